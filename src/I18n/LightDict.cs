/*
 * Bundles one localized string record per screen or feature into a single immutable dictionary.
 */
namespace Logiciel_Assistant_LOL.I18n;

public sealed record LightDict(
    HomeTabDict Home,
    TodoTabDict Todo,
    ChampionsDict Champions,
    PatchNotesDict PatchNotes,
    LiveGameDict LiveGame,
    QuestsDict Quests,
    ShopDict Shop,
    EquipmentDict Equipment,
    ForgeErrorsDict ForgeErrors);
