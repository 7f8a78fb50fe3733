namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Strings for the key-expiry renewal toast.</summary>
public sealed record NavRenewalDict(
    string Eyebrow,
    string TitleTomorrow,
    string TitleToday,
    string Body,
    string Later,
    string Renew);
