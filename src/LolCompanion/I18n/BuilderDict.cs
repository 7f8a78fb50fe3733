namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Dict de la vue Builder (page produits dédiée). Un record regroupe toutes
/// les chaînes affichées par la vue Builder.
/// </summary>

public sealed record BuilderFiltersDict(
    string Region,
    string League,
    string Time,
    string Reset);

public sealed record BuilderEditorDict(
    string ModeBuilder,
    string ModeMods,
    string SlotsLabel,
    string RunesLabel,
    string Import,
    string Save,
    string ClearAll,
    string Status,       // {0} champion, {1} winrate, {2} matchs
    string Empty,
    string SectionConsumables,
    string SectionBoots,
    string SectionCore,
    string SectionRight,
    string SectionLeft,
    string SectionTrinket);

public sealed record BuilderListDict(
    string Title,
    string SeeMore,
    string Load,
    string Copy,
    string Publish,
    string Pro,
    string NoMatches,
    string NoTitle);

public sealed record BuilderDetailsDict(
    string Title,
    string Runes,
    string NoRunes,
    string Items,
    string NoItems,
    string NoName);

public sealed record BuilderRunesDict(
    string Title,
    string NoRunes,
    string Primary,
    string Secondary,
    string Fragments,
    string Offense,
    string Flex,
    string Defense,
    string Sync,
    string New,
    string Current,
    string Loading,
    string Error,
    string AutoSelect,
    string PrimarySelectHint,
    string SecondarySelectHint,
    string NeedDifferentTree,
    string LoadOnlineRunes,
    string AssignPrimaryRune,
    string ChooseSecondaryTree,
    string ChooseTwoSecondaryRunes);

public sealed record BuilderPublishDict(
    string Title,
    string Subtitle,
    string NicknameLabel,
    string BuildTitleLabel,
    string DescriptionLabel,
    string RoleLabel,
    string RoleNone,
    string RoleTop,
    string RoleJungle,
    string RoleMid,
    string RoleAdc,
    string RoleSupport,
    string PatchLabel,
    string Cancel,
    string Publish,
    string Publishing,
    string ErrNickname,
    string ErrTitle,
    string ErrPublish);

public sealed record BuilderItemDict(
    string Title,
    string TitleNamed,
    string Previous,
    string Next,
    string Stats,
    string Description,
    string Components,
    string BuildsInto,
    string NoTag,
    string NoDescription);

public sealed record BuilderDict(
    BuilderFiltersDict Filters,
    BuilderEditorDict Editor,
    BuilderListDict List,
    BuilderDetailsDict Details,
    BuilderRunesDict Runes,
    BuilderPublishDict Publish,
    BuilderItemDict Item);
