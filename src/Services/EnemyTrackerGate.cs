using System.Linq;
using System.Text.Json;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Garde-fou des flèches de direction d'ennemi (mini-map) : les suivis ne
/// sont instanciés qu'une fois le roster exploitable, c.-à-d. quand chaque
/// clé de champion est une entrée du dictionnaire statique. Un roster encore
/// incomplet est retenté jusqu'à <see cref="MaxTentatives"/> sondages ; au-delà,
/// on instancie quand même. Une fois la décision prise, le garde-fou est
/// verrouillé pour la partie.
///
/// Classe pure, sans XAML ni état global : testable sans WPF.
/// </summary>
public sealed class EnemyTrackerGate
{
    /// <summary>Nombre maximal de sondages avec un roster incomplet : au dernier,
    /// on instancie quand même et on verrouille pour la partie.</summary>
    public const int MaxTentatives = 5;

    public int Tentatives { get; private set; }
    public bool Verrouille { get; private set; }

    public enum Decision
    {
        /// <summary>Ne pas toucher aux suivis : conserver les existants, n'en créer aucun.</summary>
        Patienter,
        /// <summary>Retenter au sondage suivant (nonResolus renseigné pour le log).</summary>
        Retenter,
        /// <summary>Instancier les suivis manquants maintenant.</summary>
        Retenir,
    }

    /// <param name="enemies">Roster candidat.</param>
    /// <param name="nonResolus">Ennemis dont la clé de champion n'est pas
    /// encore résolue, formatés pour le log (vide si tout est résolu ou si la
    /// décision est Patienter).</param>
    public Decision Evaluer(IReadOnlyList<Models.EnemyPlayer> enemies, out IReadOnlyList<string> nonResolus)
    {
        nonResolus = Array.Empty<string>();
        if (Verrouille || enemies == null || enemies.Count == 0)
            return Decision.Patienter;

        Tentatives++;
        var pasEncore = enemies.Where(e => !EstResolu(e.ChampionKey)).ToList();
        if (pasEncore.Count > 0)
        {
            nonResolus = pasEncore.Select(e => string.IsNullOrWhiteSpace(e.ChampionName)
                ? $"(sans nom, clé « {e.ChampionKey} »)"
                : $"{e.ChampionName} (clé « {e.ChampionKey} »)").ToList();
            if (Tentatives < MaxTentatives)
                return Decision.Retenter;
        }
        Verrouille = true;
        return Decision.Retenir;
    }

    /// <summary>Vrai si la clé est une entrée (objet) du dictionnaire statique,
    /// c.-à-d. un vrai nom de champion utilisable pour l'instanciation.</summary>
    public static bool EstResolu(string championKey)
    {
        if (string.IsNullOrWhiteSpace(championKey)) return false;
        try { return ChampionDataService.Document.RootElement.TryGetProperty(championKey, out var entry) && entry.ValueKind == JsonValueKind.Object; }
        catch { return true; } // dictionnaire indisponible : ne jamais boucler pour rien
    }
}
