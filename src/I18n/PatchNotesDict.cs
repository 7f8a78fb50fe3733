namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Clés UI du panneau patch notes, par langue.</summary>
public sealed record PatchNotesDict(
    string Version, string Loading, string Retry, string Empty,
    string Eyebrow, string Highlights,
    string PatchTitle, string SectionChampions, string SectionItems,
    string SectionRunes, string SectionSystem, string DescriptionToggle);
