/*
 * Immutable positional records that group display strings for AI analysis, analysis errors and the
 * post-game timeline; being records, two instances with identical strings compare equal.
 */
namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Quota count text comes in One and Other variants, leaving the caller to pick the form by count.
/// </summary>
public sealed record AnalysisAiDict(
    string Title, string Quick, string Detailed,
    string QuotaCountOne, string QuotaCountOther, string Truncated, string Placeholder,
    string RunningQuick, string RunningDetailed);

/// <summary>
/// Field order matters, since positional construction binds arguments by position, not by name.
/// </summary>
public sealed record AnalysisErrorsDict(
    string BackendMissing, string Network, string Unauthenticated,
    string QuotaShortOne, string QuotaShortOther, string QuotaExhausted,
    string ResetSuffix, string ResetDateFormat,
    string Unavailable, string Unexpected, string EmptyAnalysis,
    string QuickLower, string DetailedLower);
/// <summary>Libellés du POST-GAME TIMELINE.</summary>
public sealed record PostGameTimelineDict(
    string UnknownKiller, string TowerDestroyed, string InhibitorDestroyed,
    string ObjectiveKilled, string ObjectiveKilledPlural, string BaronSuffix,
    string DragonSoul, string DragonProgress, string GameEnd);
