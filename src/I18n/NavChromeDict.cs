namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Per-language payload of the window-control
/// tooltips.</summary>
public sealed record NavChromeDict(
    string Minimize,
    string Maximize,
    string Restore,
    string Close);
