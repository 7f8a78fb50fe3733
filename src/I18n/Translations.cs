/*
 * Declares an immutable record that groups the home tab's localized UI strings, one string per
 * label, prompt or error message.
 */
namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Each positional parameter becomes an init-only property, so adding, removing or reordering one
/// changes the constructor and breaks every positional construction of this record.
/// </summary>
public sealed record HomeTabDict(
    string LcuNotDetected,
    string TrackedAccountReadOnly,
    string LcuConnected,
    string AccountLabel,
    string DetectedAccounts,
    string RiotIdLabel,
    string Add,
    string Follow,
    string Remove,
    string Refresh,
    string UntrackConfirm,
    string UntrackTitle,
    string NoAccount,
    string LoadingMatches,
    string NoMatch,
    string Verifying,
    string VerifyNetworkError,
    string ThisAccount,
    string RiotIdUnavailable,
    string RiotIdUnavailableTracked,
    string TrackedAccounts,
    string InvalidRiotIdFormat,
    string RiotIdNotFound
);
