/*
 * Immutable records hold localized workshop text, and WorkshopDict bundles one record per section
 * into a single object.
 */
namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Parameters are positional, so adding or reordering a string changes the constructor, and every
/// place that builds these records must be updated.
/// </summary>
public sealed record WorkshopJungleDict(
    string Title, string Subtitle, string Intro,
    string SearchPlaceholder,
    string AllSides, string SideBlueFilter, string SideRedFilter,
    string SideBlueBadge, string SideRedBadge,
    string Empty);

public sealed record WorkshopPublishDict(
    string Title, string Subtitle, string NicknameLabel, string PathTitleLabel, string DescriptionLabel, string PatchLabel,
    string Cancel, string Publish, string Publishing,
    string ErrNickname, string ErrTitle, string ErrPublish);

public sealed record WorkshopErrorsDict(
    string NotSignedInPublish, string NotSignedInUnpublish, string DeleteRefused);

/// <summary>
/// All five section records are constructor arguments, so each language must supply every section
/// at once.
/// </summary>
public sealed record WorkshopDict(
    WorkshopSharedDict Shared,
    WorkshopBuildsDict Builds,
    WorkshopJungleDict Jungle,
    WorkshopPublishDict Publish,
    WorkshopErrorsDict Errors);
