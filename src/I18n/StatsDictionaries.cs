/*
 * Declares three sealed, positional records that only hold strings, grouped as stats settings,
 * match history and relative time text.
 */
namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Arguments bind by position, so reordering parameters silently swaps text at every positional
/// construction site.
/// </summary>
public sealed record StatsConfigDict(
    string SectionStats,
    string Cs,
    string CsPerMin,
    string GoldPerMin,
    string Kda,
    string Level,
    string VisionScore,
    string SectionDisplay,
    string CompareWithEnemy);

public sealed record StatsHistoryDict(
    string FilterSeason,
    string Empty,
    string Expand,
    string Collapse,
    string Loading,
    string DetailUnavailable,
    string Victory,
    string Defeat,
    string PerfectKda,
    string KdaSuffix,
    string QueueFallback,
    string CardLine);

/// <summary>
/// Records compare by value, so equal strings mean equal instances.
/// </summary>
public sealed record StatsTimeDict(
    string JustNow,
    string MinutesAgo,
    string HoursAgo,
    string DaysAgo);
