namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Splash screen strings shown during startup and update checks.</summary>
public sealed record NavSplashDict(
    string Starting,
    string LoadingApp,
    string UpdateDevMode,
    string UpdateChecking,
    string UpdateDownloading,
    string UpdateInstalling,
    string PreviewChannelNotice);

/// <summary>Strings for the &ldquo;update ready&rdquo; toast.</summary>
public sealed record NavUpdateDict(
    string ReadyTitle,
    string ReadyBody);

/// <summary>Strings for the &ldquo;crash detected&rdquo; toast.</summary>
public sealed record NavCrashDict(
    string Title,
    string Body);
