namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Player-facing NAMES of Data Dragon item-stat keys and champion base stats
/// ("Attaque Magique", "Tenacité", "Armure"…), one set per language.
/// </summary>
public sealed record GameStatsDict(
    string AttackDamage,
    string AbilityPower,
    string Health,
    string Mana,
    string Armor,
    string MagicResist,
    string Lethality,
    string MagicPen,
    string MoveSpeed,
    string Crit,
    string HealthRegen,
    string ManaRegen,
    string AttackSpeed,
    string AttackRange,
    string AbilityHaste,
    string ArmorPenPercent,
    string MagicPenPercent,
    string LifeSteal,
    string Omnivamp,
    string Tenacity,
    string Heal);

/// <summary>
/// Maps Data Dragon stat keys to labels from the current language's GameStatsDict. The "switch {
/// var s =&gt; ... }" form only binds that dictionary to s. It is read on every call and never
/// cached, so a language change shows on the next lookup. Keys must match exactly, case included;
/// anything else returns null, which callers must handle. Item and base keys share fields, so
/// "FlatHPPoolMod" and "hp" both give Health. "PercentCooldownMod" shows the AbilityHaste label.
/// AttackRange is reachable only from base stats.
/// </summary>
public static class GameStats
{
    /// <summary>
    /// Label for a Data Dragon item-stat key in the CURRENT language
    /// (Fr: FlatPhysicalDamageMod => "Attaque Physique"), or null for an
    /// unknown key.
    /// </summary>
    public static string? ItemModLabel(string ddragonKey) => Loc.I.T.Game.Stats switch
    {
        var s => ddragonKey switch
        {
            "FlatPhysicalDamageMod"       => s.AttackDamage,
            "FlatMagicDamageMod"          => s.AbilityPower,
            "FlatHPPoolMod"               => s.Health,
            "FlatMPPoolMod"               => s.Mana,
            "FlatArmorMod"                => s.Armor,
            "FlatSpellBlockMod"           => s.MagicResist,
            "FlatArmorPenetrationMod"     => s.Lethality,
            "FlatMagicPenetrationMod"     => s.MagicPen,
            "FlatMovementSpeedMod"        => s.MoveSpeed,
            "FlatCritChanceMod"           => s.Crit,
            "FlatHPRegenMod"              => s.HealthRegen,
            "FlatMPRegenMod"              => s.ManaRegen,
            "PercentAttackSpeedMod"       => s.AttackSpeed,
            "PercentCooldownMod"          => s.AbilityHaste,
            "PercentArmorPenetrationMod"  => s.ArmorPenPercent,
            "PercentMagicPenetrationMod"  => s.MagicPenPercent,
            "PercentLifeStealMod"         => s.LifeSteal,
            "OmniVamp"                    => s.Omnivamp,
            "Tenacity"                    => s.Tenacity,
            "PercentHealingMod"           => s.Heal,
            _ => null
        }
    };

    /// <summary>
    /// Player-facing NAME of a champion BASE stat (Data Dragon key) in the
    /// CURRENT language, or null for an unknown key.
    /// </summary>
    public static string? BaseStatLabel(string ddragonKey) => Loc.I.T.Game.Stats switch
    {
        var s => ddragonKey switch
        {
            "hp"          => s.Health,
            "hpregen"     => s.HealthRegen,
            "mp"          => s.Mana,
            "mpregen"     => s.ManaRegen,
            "armor"       => s.Armor,
            "spellblock"  => s.MagicResist,
            "attackdamage" => s.AttackDamage,
            "attackspeed" => s.AttackSpeed,
            "attackrange" => s.AttackRange,
            "movespeed"   => s.MoveSpeed,
            "crit"        => s.Crit,
            _ => null
        }
    };
}
