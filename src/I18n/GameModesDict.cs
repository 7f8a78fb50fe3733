namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Libellés des modes de jeu, par langue.</summary>
public sealed record GameModesDict(
    string Classic, string Aram, string PracticeTool,
    string Urf, string OneForAll, string Tutorial);
