namespace Logiciel_Assistant_LOL.I18n;

public sealed record WorkshopBuildsDict(
    string Title,
    string Subtitle,
    string Intro,
    string SearchPlaceholder,
    string AllRoles,
    string Empty,
    string Like,
    string Unlike,
    string LikeOwn,
    string LikeSignedOut,
    string LikeError,
    string LikeUnavailable);
