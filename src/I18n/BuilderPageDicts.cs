using System.Windows;
using System.Windows.Controls;

namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Localized strings for the build details page.
/// </summary>
public sealed record BuilderDetailsDict(
    string Title,
    string TitleNamed,
    string ShowLabel,
    string WholeBuild,
    string TotalGold,
    string NoStats);

/// <summary>
/// Localized strings for the rune page editor.
/// </summary>
public sealed record BuilderRunesDict(
    string Title,
    string TitleNamed,
    string PrimaryTree,
    string SecondaryTree,
    string SecondaryHint,
    string Shards,
    string Clear,
    string Cancel,
    string Confirm,
    string Loading,
    string Unavailable,
    string UnavailableHint,
    string AppliedNote,
    string Missing,
    string MissingPrimaryTree,
    string MissingKeystone,
    string MissingPrimaryOne,
    string MissingPrimaryOther,
    string MissingSecondaryTree,
    string MissingSecondaryOne,
    string MissingSecondaryOther,
    string MissingShardsOne,
    string MissingShardsOther,
    string ConfirmClear,
    string Keystone,
    string Row,
    string Defense,
    string IncompleteExport);
