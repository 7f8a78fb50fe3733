namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Sidebar tabs dictionary.
///
/// <para>17 tab labels + 1 shared "Coming Soon" badge.</para>
/// </summary>
public sealed record NavTabsDict(
    string Home,
    string Overlay,
    string Todo,
    string LiveGame,
    string Champions,
    string PatchNotes,
    string Quests,
    string Shop,
    string Equipment,
    string JunglePath,
    string Scenarios,
    string ItemBuilds,
    string WorkshopBuilds,
    string WorkshopJungle,
    string MatchUp,
    string PostGame,
    string Tournaments,
    string SoonBadge);

/// <summary>
/// Sidebar group headers dictionary. 7 group titles shown above the nav
/// groups in the sidebar.
/// </summary>
public sealed record NavGroupsDict(
    string Overlay,
    string Navigation,
    string Forge,
    string Customisation,
    string Workshop,
    string AiAnalysis,
    string ComingSoon);
