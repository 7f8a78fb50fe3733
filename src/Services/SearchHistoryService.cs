using System.IO;
using System.Text.Json;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Derniers comptes recherchés, persistés dans le dossier de données utilisateur, sur le
/// modèle de <see cref="SettingsService"/>.
/// </summary>
public static class SearchHistoryService
{
    internal static string? StorePathOverride { get; set; }
    private static string StorePath => StorePathOverride ?? Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Logiciel-Assistant-LOL",
        "search-history.json");

    private static List<string> _entries = [];

    public static int MaxEntries { get; set; } = 10;

    static SearchHistoryService()
    {
        Load();
    }

    /// <summary>Entrées dans l'ordre le plus récent en premier.</summary>
    public static IReadOnlyList<string> Entries => _entries;

    private static void Load()
    {
        try
        {
            if (!File.Exists(StorePath))
                return;
            _entries = JsonSerializer.Deserialize<List<string>>(File.ReadAllText(StorePath)) ?? [];
        }
        catch
        {
            _entries = [];
            try { File.Copy(StorePath, StorePath + ".bak", true); } catch { }
        }
    }

    private static void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
            File.WriteAllText(StorePath, JsonSerializer.Serialize(_entries, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
    }

    /// <summary>Enregistre une recherche : remontée en tête, dédupliquée sans tenir compte
    /// de la casse, tronquée à <see cref="MaxEntries"/>. Une entrée vide est ignorée.</summary>
    public static void Add(string riotId)
    {
        var id = riotId?.Trim() ?? "";
        if (string.IsNullOrEmpty(id)) return;

        _entries.RemoveAll(e => string.Equals(e, id, StringComparison.OrdinalIgnoreCase));
        _entries.Insert(0, id);
        if (_entries.Count > MaxEntries)
            _entries.RemoveRange(MaxEntries, _entries.Count - MaxEntries);

        Save();
    }

    /// <summary>
    /// Comptes correspondant à <paramref name="typed"/> (sous-chaîne, casse ignorée), ordre de
    /// l'historique, l'entrée déjà tapée en entier exclue de sa propre liste de suggestions.
    /// Renvoie tout l'historique plafonné quand <paramref name="typed"/> est vide.
    /// </summary>
    public static List<string> Suggest(string typed)
    {
        var q = typed?.Trim() ?? "";
        if (string.IsNullOrEmpty(q))
            return _entries.Take(MaxEntries).ToList();

        return _entries
            .Where(e => e.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                        && !string.Equals(e, q, StringComparison.OrdinalIgnoreCase))
            .Take(MaxEntries)
            .ToList();
    }
}
