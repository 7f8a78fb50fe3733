namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Dictionary for in-game data that overlay modules read: post-game stat
/// labels, objective names and stat-shard names.
/// </summary>
public sealed record GameDict(
    GameStatsDict Stats,
    GameObjectivesDict Objectives,
    GameShardsDict Shards);

/// <summary>
/// Translated names for objectives shown on PostGameStats.
/// </summary>
public sealed record GameObjectivesDict(
    string BaronNashor,
    string RiftHerald,
    string Voidgrubs,
    string Atakhan,
    string DragonFire,
    string DragonWater,
    string DragonEarth,
    string DragonAir,
    string DragonHextech,
    string DragonChemtech,
    string DragonElder,
    string DragonGeneric,
    string EliteMonsterUnknown)
{
    /// <summary>
    /// Picks the right dragon label for a given monsterSubType string (the
    /// API uses tagged variants like FIRE_DRAGON, WATER_DRAGON, ...).
    /// Falls back to the generic dragon label for unknown subtypes.
    /// </summary>
    public string DragonBySubType(string? subType) => subType switch
    {
        "FIRE_DRAGON"     => DragonFire,
        "WATER_DRAGON"    => DragonWater,
        "EARTH_DRAGON"    => DragonEarth,
        "AIR_DRAGON"      => DragonAir,
        "HEXTECH_DRAGON"  => DragonHextech,
        "CHEMTECH_DRAGON" => DragonChemtech,
        "ELDER_DRAGON"    => DragonElder,
        _                 => DragonGeneric,
    };
}

/// <summary>
/// Translated stat-shard names (PostGameStats).
/// </summary>
public sealed record GameShardsDict(
    string AdaptiveForce,
    string AttackSpeed,
    string AbilityHaste,
    string MoveSpeed,
    string HealthScaling,
    string Health,
    string TenacitySlowResist)
{
    /// <summary>
    /// Lookup by stat-shard ID; returns null for unknown IDs.
    /// </summary>
    public string? ById(int id) => id switch
    {
        5008 => AdaptiveForce,
        5005 => AttackSpeed,
        5007 => AbilityHaste,
        5010 => MoveSpeed,
        5001 => HealthScaling,
        5011 => Health,
        5013 => TenacitySlowResist,
        _ => null,
    };
}
