using System.Windows;

namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Both members are strings, so swapping them in a positional call still compiles; keep this order.
/// </summary>
public sealed record StatsBadgeDict(string Label, string Describe);

/// <summary>
/// All thirteen parameters are strings, so reordering or inserting one silently mislabels
/// positional callers instead of failing to compile.
/// </summary>
public sealed record StatsScoreboardDict(
    string ComparisonTitle, string RowKills, string RowGold, string RowDamageDealt, string RowDamageTaken,
    string RowVision, string TeamBlue, string TeamRed, string Versus, string Victory, string Defeat,
    string TeamHeader, string PlayerLine);

/// <summary>
/// Arbo localization.stats.* — page Statistiques matchs (config, historique, timeline, files,
/// détail, radar, badges, scoreboard).
/// </summary>
public sealed record StatsDict(
    StatsConfigDict Config, StatsHistoryDict History, StatsTimeDict Time, StatsQueuesDict Queues,
    StatsDetailDict Detail, StatsRadarDict Radar, StatsBadgesDict Badges, StatsScoreboardDict Scoreboard);

/// <summary>
/// Camps jungle neutres (timeline).
/// </summary>
public sealed record JungleCampsDict(
    string BlueBuff, string Gromp, string Wolves, string Raptors, string RedBuff, string Krugs, string Scuttler);
