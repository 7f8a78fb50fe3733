namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Sub-dictionary of UI strings for the Todo tab.
/// </summary>
public sealed record TodoTabDict(
    string MyLists,
    string SetActive,
    string UnsetActive,
    string EditList,
    string Delete,
    string NewList,
    string ActiveBadge,
    string ItemsHeader,
    string TitleField,
    string DescriptionField,
    string ItemsField,
    string AddItem,
    string CreateList,
    string SaveList,
    string EmptyList
);
