using System.Windows;

namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Strings of the Items Builder editor.
/// </summary>
public sealed record BuilderEditorDict(
    string Filters,
    string ClearFilters,
    string SearchItem,
    string Back,
    string NameLabel,
    string ChampionLabel,
    string Runes,
    string RunesSet,
    string Details,
    string Save,
    string Saved,
    string NewBlock,
    string AddBlock,
    string DropItemsHere,
    string ItemTooltip,
    string ItemCount,
    string RunesApplied,
    string NoRunes,
    string TempTitle,
    string TempSubtitle,
    string TempConfirm,
    string TempCancel);
