namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Dictionary slice for the My Builds page.
/// </summary>
/// <param name="MyBuilds">Page header title</param>
/// <param name="NewBuild">New build button</param>
/// <param name="Empty">Message shown when there are no builds</param>
/// <param name="NoChampion">Label for a build linked to no champion</param>
/// <param name="NoChampionWarning">Warning - the linked champion is absent</param>
/// <param name="NoChampionHint">Hint shown with the missing-champion warning</param>
/// <param name="DefaultInGame">Badge - default in-game build</param>
/// <param name="RankInGroup">Badge - rank within its group</param>
/// <param name="ActiveBadge">Card badge - build active</param>
/// <param name="WorkshopBadge">Card badge - workshop build</param>
/// <param name="ByCreator">Card byline naming the creator</param>
/// <param name="ActiveCountNone">No build active</param>
/// <param name="ActiveCountOne">1 build active</param>
/// <param name="ActiveCountOther">N builds active</param>
/// <param name="BlockCountOne">Card footer - 1 block</param>
/// <param name="BlockCountOther">Card footer - N blocks</param>
/// <param name="ItemCountOne">Card footer - 1 item</param>
/// <param name="ItemCountOther">Card footer - N items</param>
/// <param name="MoveUpTooltip">Move up tooltip</param>
/// <param name="MoveDownTooltip">Move down tooltip</param>
/// <param name="Activate">Activate action</param>
/// <param name="Deactivate">Deactivate action</param>
/// <param name="Publish">Publish action</param>
/// <param name="Unpublish">Unpublish action</param>
/// <param name="PublishTooltip">Publish tooltip</param>
/// <param name="UnpublishTooltip">Unpublish tooltip</param>
/// <param name="Edit">Edit action</param>
/// <param name="Duplicate">Duplicate action</param>
/// <param name="ConfirmDuplicate">Duplicate confirmation prompt</param>
/// <param name="ConfirmDelete">Delete confirmation prompt</param>
/// <param name="Published">Card badge - published</param>
/// <param name="ConfirmUnpublish">Unpublish confirmation prompt</param>
/// <param name="UnpublishError">Unpublish error message</param>
/// <param name="DefaultTooltip">Default badge tooltip</param>
/// <param name="RankTooltip">Rank badge tooltip</param>
/// <param name="ErrorTitle">Error dialog title</param>
/// <param name="RunePageLabel">Rune-page indicator label</param>
/// <param name="RunePageNone">Shown when there is no rune page</param>
/// <param name="RunePageRename">Rune-page rename tooltip</param>
/// <param name="RunePageHelp">Rune-page help text</param>
/// <param name="RunePageClientClosed">Shown when the game client is closed</param>
public sealed record BuilderListDict(
    string MyBuilds,
    string NewBuild,
    string Empty,
    string NoChampion,
    string NoChampionWarning,
    string NoChampionHint,
    string DefaultInGame,
    string RankInGroup,
    string ActiveBadge,
    string WorkshopBadge,
    string ByCreator,
    string ActiveCountNone,
    string ActiveCountOne,
    string ActiveCountOther,
    string BlockCountOne,
    string BlockCountOther,
    string ItemCountOne,
    string ItemCountOther,
    string MoveUpTooltip,
    string MoveDownTooltip,
    string Activate,
    string Deactivate,
    string Publish,
    string Unpublish,
    string PublishTooltip,
    string UnpublishTooltip,
    string Edit,
    string Duplicate,
    string ConfirmDuplicate,
    string ConfirmDelete,
    string Published,
    string ConfirmUnpublish,
    string UnpublishError,
    string DefaultTooltip,
    string RankTooltip,
    string ErrorTitle,
    string RunePageLabel,
    string RunePageNone,
    string RunePageRename,
    string RunePageHelp,
    string RunePageClientClosed
);
