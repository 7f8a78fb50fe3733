namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Translated strings for the nav/compact-bar Account button.</summary>
public sealed record NavAccountDict(string SignIn, string SignOut, string DefaultUsername);
