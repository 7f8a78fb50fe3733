/*
 * Holds one localized label per known game queue and resolves a numeric queue id to its label,
 * returning null for ids it does not recognize.
 */
namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Localized display names for the Stats page's per-queue buckets, keyed by
/// QueueId.
/// </summary>
public sealed record StatsQueuesDict(
    string Custom,
    string NormalDraft,
    string RankedSolo,
    string NormalBlind,
    string RankedFlex,
    string Aram,
    string Swiftplay,
    string Clash,
    string Urf,
    string OneForAll,
    string UltimateSpellbook,
    string Arena,
    string UrfPick)
{
    /// <summary>
    /// Lists exactly the ids that Label matches, in the same order, so each id here yields a
    /// non-null label.
    /// </summary>
    public static readonly int[] KnownIds = { 0, 400, 420, 430, 440, 450, 480, 700, 900, 1020, 1400, 1700, 1900 };

    /// <summary>
    /// A null or unlisted id reaches the discard arm and yields null, so Label(420) returns
    /// RankedSolo while Label(999) returns null.
    /// </summary>
    public string? Label(int? queueId) => queueId switch
    {
        0 => Custom,
        400 => NormalDraft,
        420 => RankedSolo,
        430 => NormalBlind,
        440 => RankedFlex,
        450 => Aram,
        480 => Swiftplay,
        700 => Clash,
        900 => Urf,
        1020 => OneForAll,
        1400 => UltimateSpellbook,
        1700 => Arena,
        1900 => UrfPick,
        _ => null
    };
}
