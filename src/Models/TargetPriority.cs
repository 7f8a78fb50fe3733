using System;
using System.Collections.Generic;
using System.Linq;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Models;

/// <summary>
/// Score brut de cible prioritaire. Calcul pur : pas d'I/O, pas d'UI.
/// Agrège 3 axes côté ennemi — menace /100 (classe de dégâts), fed
/// (or / KDA / niveau) et fragilité (inverse de la frontline).
/// </summary>
public sealed class TargetPriority
{
    /// <summary>Poids de l'axe menace dans la formule de score.</summary>
    public const double WeightThreat = 0.40;
    /// <summary>Poids de l'axe fed dans la formule de score.</summary>
    public const double WeightFed = 0.35;
    /// <summary>Poids de l'axe fragilité dans la formule de score.</summary>
    public const double WeightFragility = 0.25;
    public const double ThreatOffensive = 100; // AD, AP ou mixte
    // Un profil absent donne 50/100 : la classe de dégâts est inconnue,
    // suffisamment pour ne pas écarter un champion du classement.
    public const double ThreatUnknown = 50;    // classe inconnue
    public const double ThreatTank = 10;       // Tank : menace faible
    // Fed = moyenne pondérée des trois composantes normalisées ×100.
    public const double FedWeightGold = 0.50;
    /// <summary>
    /// The gold, KDA and level weights sum to 1.0, so the fed score stays within 0 to 100.
    /// </summary>
    public const double FedWeightKda = 0.35;
    public const double FedWeightLevel = 0.15;
    /// <summary>
    /// Applies only to non-frontline enemies: fed at 60 or above reads as a carry, below it as
    /// fragile.
    /// </summary>
    public const double FedNourriThreshold = 60;   // en dessous : « Cible fragile »
    public const string ReasonCarryNourri = "Carry nourri";
    public const string ReasonCibleFragile = "Cible fragile";
    public const string ReasonFrontline = "Éviter — frontline";

    public string Champion { get; init; } = "";
    public string Position { get; init; }
    public int Score { get; init; }
    public TargetVerdict Verdict { get; init; }
    public string Reason { get; init; } = "";
    public bool IsFrontline { get; init; }
    /// <summary>Sous-score menace /100 selon la classe de dégâts.</summary>
    public double ThreatScore { get; init; }
    /// <summary>Sous-score fed /100 (or, KDA et niveau pondérés).</summary>
    public double FedScore { get; init; }
    /// <summary>Sous-score fragilité /100 — 0 si frontline, sinon 100.</summary>
    public double FragilityScore { get; init; }

    /// <summary>
    /// Profile → score /100 + verdict + raison. Score = <c>0.40 ×
    /// Threat + 0.35 × Fed + 0.25 × Fragility</c>, borné entre 0 et 100.
    /// Verdict : Eviter en posture frontline, sinon Prioriser ; la raison
    /// distingue une cible nourrie d'une cible fragile.
    /// </summary>
    public static TargetPriority From(EnemyTargetSnapshot e)
    {
        // A missing profile counts as Unknown damage and non-frontline. The enemy is then still
        // ranked and gets Prioriser.
        var klass = e.Profile?.Damage ?? DamageClass.Unknown;
        var frontline = e.Profile?.IsFrontline ?? false;

        var threat = klass switch
        {
            DamageClass.Ad or DamageClass.Ap or DamageClass.Mixed => ThreatOffensive,
            DamageClass.Tank => ThreatTank,
            _ => ThreatUnknown,
        };
        var fed = FedScoreOf(e);
        double fragility = frontline ? 0 : 100;

        // The weights sum to 1, so the clamp only bounds the sum. Example: an AD carry with fed 70
        // and no frontline gives 40 + 24.5 + 25 = 89.5, which rounds away from zero to 90.
        var score = (int)Math.Round(ClampScore(
            (WeightThreat * threat) +
            (WeightFed * fed) +
            (WeightFragility * fragility)),
            MidpointRounding.AwayFromZero);

        // The verdict depends only on frontline, never on the score, so a high-scoring frontline
        // enemy is still Eviter.
        var verdict = frontline
            ? TargetVerdict.Eviter
            : TargetVerdict.Prioriser;
        var reason = frontline
            ? ReasonFrontline
            : (fed >= FedNourriThreshold ? ReasonCarryNourri : ReasonCibleFragile);

        return new TargetPriority
        {
            Champion = e.Champion,
            Position = e.Position,
            Score = score,
            Verdict = verdict,
            Reason = reason,
            IsFrontline = frontline,
            ThreatScore = threat,
            FedScore = fed,
            FragilityScore = fragility,
        };
    }

    /// <summary>
    /// Composante fed /100 d'un ennemi — or, KDA et niveau normalisés sur [0,
    /// 100] puis pondérés (<see cref="FedWeightGold"/> · <see cref="FedWeightKda"/>
    /// · <see cref="FedWeightLevel"/>). Normalisation :
    /// or = <c>clamp(gold / GoldSaturation × 100)</c>, KDA = <c>clamp(kda /
    /// KdaSaturation × 100)</c>, niveau = <c>clamp((level − 6) / 12 × 100)</c>.
    /// </summary>
    public static double FedScoreOf(EnemyTargetSnapshot e)
    {
        // Example: 6000 gold gives 50, and 15000 gold saturates at 100.
        var goldComponent = ClampScore(e.EstimatedGold / (double)GoldSaturation * 100);
        // Example: a KDA of 2.5 gives 50. Zero deaths with 3 kills and 4 assists gives a ratio of
        // 7, capped at 100.
        var kdaComponent = ClampScore(KdaRatioOf(e) / KdaSaturation * 100);
        // Level 6 or below gives 0, level 12 gives 50, and level 18 or above gives 100, so TOP
        // levels 19 and 20 add nothing.
        var levelComponent = ClampScore((e.Level - LevelFloor) / (double)(LevelCap - LevelFloor) * 100);
        return (FedWeightGold * goldComponent)
            + (FedWeightKda * kdaComponent)
            + (FedWeightLevel * levelComponent);
    }

    /// <summary>Cibles prioritaires d'une posture : Eviter en queue, sinon score décroissant.</summary>
    public static IReadOnlyList<TargetPriority> Rank(IEnumerable<EnemyTargetSnapshot>? enemies)
    {
        // A null sequence yields an empty list. Null elements are dropped in the query below.
        if (enemies is null)
            return Array.Empty<TargetPriority>();
        // ToList builds the ranking once, so callers can enumerate the result repeatedly without
        // recomputing From.
        return enemies
            .Where(e => e is not null)
            .Select(From)
            .OrderBy(t => t.Verdict == TargetVerdict.Eviter ? 1 : 0) // Eviter en queue
            .ThenByDescending(t => t.Score)
            .ThenBy(t => t.Champion, StringComparer.OrdinalIgnoreCase) // départage déterministe
            .ToList();
    }

    /// <summary>Les <paramref name="count"/> premières cibles (2 par défaut).</summary>
    public static IReadOnlyList<TargetPriority> Top(IEnumerable<EnemyTargetSnapshot>? enemies, int count = 2)
        => count <= 0
            ? Array.Empty<TargetPriority>()
            : Rank(enemies).Take(count).ToList();

    // ---------------------------------------------------------------------------
    // Internes
    // ---------------------------------------------------------------------------

    /// <summary>Saturation or pour la composante fed.</summary>
    public const int GoldSaturation = 12000;
    /// <summary>Saturation KDA pour la composante fed.</summary>
    public const double KdaSaturation = 5;
    /// <summary>Niveau plancher de la normalisation fed (niveau 6 = composante nulle).</summary>
    public const int LevelFloor = 6;
    /// <summary>Niveau plafond de la normalisation fed (niveau 18 = composante maximale).</summary>
    public const int LevelCap = 18;

    /// <summary>
    /// KDA ennemi sans règle ×0 : 0 mort = autant de points que kills + assists.
    /// </summary>
    private static double KdaRatioOf(EnemyTargetSnapshot e)
        => e.Deaths == 0 ? e.Kills + e.Assists : (double)(e.Kills + e.Assists) / e.Deaths;

    /// <summary>
    /// Bounds a value to [0, 100]. It is applied to each fed component and to the final weighted
    /// score.
    /// </summary>
    private static double ClampScore(double v) => Math.Min(100, Math.Max(0, v));
}
