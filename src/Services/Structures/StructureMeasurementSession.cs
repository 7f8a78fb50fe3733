using System;
using System.Collections.Generic;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// L'état d'une mesure de positions : cinq captures à partir de la soixantième seconde de jeu,
/// espacées d'au moins six secondes, puis consensus. Chaque changement de géométrie remet les
/// captures à zéro et incrémente une version : une capture lancée avant revient périmée et ne
/// compte pour rien.
/// </summary>
public sealed class StructureMeasurementSession
{
    /// <summary>
    /// Première capture au plus tôt, en secondes de jeu.
    /// </summary>
    public const double WindowStartSeconds = 60;

    /// <summary>Espacement minimal entre deux captures, en secondes de jeu.</summary>
    public const double IntervalSeconds = 6;

    /// <summary>
    /// Avance, en secondes, avec laquelle les fantômes sont masqués avant le début de la fenêtre.
    /// </summary>
    public const double GhostMarginSeconds = 2;

    private readonly List<IReadOnlyDictionary<string, StructureObservation?>> _captures = [];

    private (double Left, double Top, double Size)? _geometrie;
    private double? _derniere;
    private int _version;

    public bool CaptureInFlight { get; private set; }

    public IReadOnlyDictionary<string, (double X, double Y, double Score)>? Result { get; private set; }

    public int CapturesDone => _captures.Count;

    public bool IsComplete => Result is not null;

    /// <summary>
    /// Lie l'état à une géométrie de minimap. Si elle change de plus d'un pixel, les captures et le
    /// résultat sont remis à zéro ; renvoie vrai si une mesure en cours ou finie a ainsi été perdue.
    /// </summary>
    public bool BindGeometry(double left, double top, double size)
    {
        if (_geometrie is var (l, t, s) && Math.Abs(l - left) <= 1 && Math.Abs(t - top) <= 1
                                       && Math.Abs(s - size) <= 1)
            return false;
        bool changed = _geometrie is not null && (_captures.Count > 0 || Result is not null || CaptureInFlight);
        _geometrie = (left, top, size);
        _captures.Clear();
        _derniere = null;
        Result = null;
        CaptureInFlight = false;
        _version++;
        return changed;
    }

    /// <summary>Version de la session : un résultat d'observation porte la sienne et se périme seul.</summary>
    public int Version => _version;

    /// <summary>
    /// Une capture est due : géométrie liée, mesure non finie, aucune capture en cours, moins de
    /// cinq captures, temps de jeu au moins égal au début de la fenêtre et intervalle écoulé
    /// depuis la précédente.
    /// </summary>
    public bool ShouldCapture(double gameTime)
        => !IsComplete && !CaptureInFlight && _geometrie.HasValue && _captures.Count < StructurePositions.CaptureCount
           && gameTime >= WindowStartSeconds
           && (_derniere is not { } dernier || gameTime - dernier >= IntervalSeconds);

    /// <summary>Les fantômes sont masqués dès deux secondes avant la fenêtre et jusqu'à la fin de la mesure.</summary>
    public bool HidesGhosts(double gameTime) => _geometrie.HasValue && !IsComplete && gameTime >= WindowStartSeconds - GhostMarginSeconds;

    /// <summary>Marque une capture lancée à ce temps de jeu.</summary>
    public void MarkStarted(double gameTime)
    {
        CaptureInFlight = true;
        _derniere = gameTime;
    }

    /// <summary>
    /// Accepte un résultat d'observation : inerte si la version est périmée ou la session close,
    /// sinon il compte et la cinquième capture clôt la mesure par le consensus.
    /// </summary>
    public bool AddCapture(int version,
        IReadOnlyDictionary<string, StructureObservation?> observations, double sidePx)
    {
        if (version != _version) return false;
        CaptureInFlight = false;
        if (IsComplete) return false;
        _captures.Add(observations);
        if (_captures.Count >= StructurePositions.CaptureCount)
            Result = StructureMeasurement.ConsensusAll(_captures, sidePx, 0.6);
        return true;
    }

    /// <summary>
    /// Une observation annulée libère l'état : une opération annulée ne laisse pas la mesure bloquée.
    /// </summary>
    public void CancelCapture(int version)
    {
        if (version == _version) CaptureInFlight = false;
    }

    public string Describe()
        => !IsComplete
            ? _geometrie is null ? "idle" : $"measuring {_captures.Count}/{StructurePositions.CaptureCount}"
            : $"done {Result!.Count} accepted";
}
