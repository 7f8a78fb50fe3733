using System;
using System.Collections.Generic;
using System.Linq;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Une capture d'une structure : sa position (fractions du côté du minimap) et le score lu sur le
/// minimap à cet instant. Le score sert, au consensus, à écarter les lectures trop faibles.
/// </summary>
public readonly record struct StructureObservation(double X, double Y, double Score);

/// <summary>
/// D'où vient la position affichée d'une structure.
/// </summary>
public enum StructurePositionSource { Measured, Stored, Constant }

/// <summary>
/// La position retenue pour une structure, plus la relevée qui l'établit.
/// </summary>
public readonly record struct ResolvedStructurePosition(
    double X,
    double Y,
    StructurePositionSource Source,
    double? Score = null,
    string? MeasuredAt = null);

/// <summary>
/// Une position de structure enregistrée : elle passe avant la constante et garde la date de la
/// mesure qui l'a établie.
/// </summary>
public class StoredStructurePoint
{
    public double X { get; set; }
    public double Y { get; set; }
    public double? Score { get; set; }
    public string MeasuredAt { get; set; } = "";
}

/// <summary>
/// Positions des structures : consensus entre captures, puis résolution par ordre de confiance
/// (mesure, position stockée, constante). Une position mesurée n'est retenue que si au moins
/// trois captures au score suffisant tombent au même endroit, à la tolérance près ; on pivote sur
/// chaque capture et on garde le plus grand groupe concordant.
/// </summary>
public static class StructurePositions
{
    public const int CaptureCount = 5;
    public const int MinConcordant = 3;
    public const double ConcordancePx = 2.0;
    public const double SearchRadius = 0.0655;

    public static (double X, double Y, double Score)? Consensus(
        IReadOnlyList<StructureObservation?> observations, double minScore, double sidePx,
        double tolerancePx = ConcordancePx)
    {
        if (observations is null || sidePx <= 0) return null;
        var retenues = observations.Where(o => o is { } v
                                               && v.Score >= minScore && Finie(v.X) && Finie(v.Y))
                                   .Select(o => o!.Value).ToList();
        if (retenues.Count < MinConcordant) return null;
        // Tolérance en pixels du minimap, ramenée en fractions du côté.
        double tol = tolerancePx / sidePx + 1e-9;
        List<StructureObservation> meilleur = [];
        foreach (var pivot in retenues)
        {
            var groupe = retenues.Where(o => Math.Abs(o.X - pivot.X) <= tol
                                             && Math.Abs(o.Y - pivot.Y) <= tol).ToList();
            if (groupe.Count > meilleur.Count) meilleur = groupe;
        }
        return meilleur.Count < MinConcordant
            ? null
            : (Mediane(meilleur.Select(o => o.X)), Mediane(meilleur.Select(o => o.Y)),
                Mediane(meilleur.Select(o => o.Score)));
    }

    /// <summary>
    /// Résolution d'une position pour l'affichage et l'édition, par ordre de confiance : la mesure
    /// de l'instant, la position stockée, la constante partagée.
    /// </summary>
    public static ResolvedStructurePosition? Resolve(
        string key,
        IReadOnlyDictionary<string, (double X, double Y, double Score)>? measured,
        IReadOnlyDictionary<string, StoredStructurePoint>? stored,
        IReadOnlyDictionary<string, (double X, double Y)> constants,
        DateTime? measuredAt = null)
    {
        if (measured is not null && measured.TryGetValue(key, out var mesureeValue)
            && Valide(mesureeValue.X, mesureeValue.Y))
            return new ResolvedStructurePosition(
                mesureeValue.X,
                mesureeValue.Y,
                StructurePositionSource.Measured,
                mesureeValue.Score,
                measuredAt?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
        if (stored is not null && stored.TryGetValue(key, out var stockeEntry)
            && stockeEntry is { } stockee && Valide(stockee.X, stockee.Y))
            return new ResolvedStructurePosition(
                stockee.X,
                stockee.Y,
                StructurePositionSource.Stored,
                stockee.Score,
                string.IsNullOrEmpty(stockee.MeasuredAt) ? null : stockee.MeasuredAt);
        if (constants.TryGetValue(key, out var constante))
            return new ResolvedStructurePosition(constante.X, constante.Y, StructurePositionSource.Constant);
        return null;
    }

    /// <summary>
    /// La position d'une tourelle de nexus est celle de son nexus, décalée d'un vecteur fixe :
    /// elle garde la source, le score et la date du nexus.
    /// </summary>
    public static ResolvedStructurePosition? NexusTurret(
        string turretKey, Func<string, ResolvedStructurePosition?> resolveNexus)
    {
        if (!CampPositionService.NexusTurretVectors.TryGetValue(turretKey, out var vecteur))
            return null;
        var nexus = resolveNexus(CampPositionService.NexusOf(turretKey));
        if (nexus is not { } nexusValue) return null;
        return new ResolvedStructurePosition(
            nexusValue.X + vecteur.X, nexusValue.Y + vecteur.Y, nexusValue.Source, nexusValue.Score, nexusValue.MeasuredAt);
    }

    /// <summary>
    /// Le centre d'affichage : les offsets du calque ne valent que pour les points constants, pas
    /// pour une structure mesurée ou stockée.
    /// </summary>
    public static (double X, double Y) Center(ResolvedStructurePosition position, double size,
        MinimapLayerOffset offset)
        => MinimapLayerLayout.Center(position.X, position.Y, size,
            position.Source == StructurePositionSource.Constant ? offset : null);

    /// <summary>Lettre qui indique la source de la position.</summary>
    public static char Letter(StructurePositionSource source) => source switch
    {
        StructurePositionSource.Measured => 'M',
        StructurePositionSource.Stored => 'S',
        _ => 'C'
    };

    public static bool Valide(double x, double y)
        => Finie(x) && Finie(y) && x is >= 0 and <= 1 && y is >= 0 and <= 1;

    private static bool Finie(double v) => !double.IsNaN(v) && !double.IsInfinity(v);

    /// <summary>
    /// Médiane d'une suite de valeurs ; pour un nombre pair, moyenne des deux valeurs centrales.
    /// </summary>
    private static double Mediane(IEnumerable<double> valeurs)
    {
        var ordonne = valeurs.OrderBy(v => v).ToList();
        int n = ordonne.Count;
        return n % 2 == 1 ? ordonne[n / 2] : (ordonne[n / 2 - 1] + ordonne[n / 2]) / 2;
    }
}

/// <summary>
/// Fin d'une mesure : le consensus de chaque structure sur l'ensemble des captures.
/// </summary>
public static class StructureMeasurement
{
    /// <summary>
    /// Consensus, structure par structure, des observations des captures ; seules les structures
    /// qui l'atteignent sont gardées (dictionnaire vide si aucune). Null sans capture ni côté.
    /// </summary>
    public static IReadOnlyDictionary<string, (double X, double Y, double Score)>? ConsensusAll(
        IReadOnlyList<IReadOnlyDictionary<string, StructureObservation?>> captures, double sidePx, double minScore)
    {
        if (captures is null || captures.Count == 0 || sidePx <= 0) return null;
        var retenues = new Dictionary<string, (double X, double Y, double Score)>();
        foreach (string key in captures.SelectMany(c => c.Keys).Distinct())
        {
            var observations = captures.Select(c => c.TryGetValue(key, out var o) ? o : null).ToList();
            if (StructurePositions.Consensus(observations, minScore, sidePx) is { } position)
                retenues[key] = position;
        }
        return retenues;
    }
}
