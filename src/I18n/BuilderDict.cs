namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Dict de la vue Builder (page produits dédiée). Un record regroupe toutes
/// les chaînes affichées par la vue Builder.
/// </summary>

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
