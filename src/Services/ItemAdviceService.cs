/*
 * Turns a list of enemy champion names and the local champion into counter-item suggestions. Each
 * enemy is classified into threat traits (ad, ap, tank, cc, heal, invisible). Each trait is looked
 * up in a fixed table of counter-item definitions. Each definition is then filtered by the local
 * champion's damage class and by whether the item exists in DDragonItemService.Items. Results are
 * deduplicated by item id across the whole team, and ReasonLabel turns each stored reason key into
 * localized text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// One suggestion: the resolved Data Dragon item, the reason key to label it with, and the enemy
/// name that first triggered it.
/// </summary>
public class ItemAdvice
{
    public BuildItem Item { get; set; } = new();
    public string ReasonKey { get; set; } = "";
    public string ForChampion { get; set; } = "";
}

/// <summary>
/// An empty SuitableFor means the item is offered whatever the local champion's damage class (see
/// IsSuitable).
/// </summary>
public class CounterItemDef
{
    public int Id { get; set; }
    public string ReasonKey { get; set; } = "";
    public DamageClass[] SuitableFor { get; set; } = Array.Empty<DamageClass>();
}

/// <summary>
/// Smart advisor for the player's itemization vs the enemy team composition.
/// Counter-item ids are Data Dragon ids; they are only ever surfaced when
/// present in the live DDragon item list (ID ↔ price ↔ icon guarantee).
/// </summary>
public static class ItemAdviceService
{
    // Stable reason keys — catalog + UI translation lookup.
    public const string ReasonAntiHealArmorCheap = "anti_heal_armor_cheap";
    public const string ReasonAntiHealAd = "anti_heal_ad";
    public const string ReasonAntiHealArmorPenAd = "anti_heal_armor_pen_ad";
    public const string ReasonAntiHealAp = "anti_heal_ap";
    public const string ReasonTenacityBoots = "tenacity_boots";
    public const string ReasonSlowAttackersArmor = "slow_attackers_armor";
    public const string ReasonCleanseCcAd = "cleanse_cc_ad";
    public const string ReasonMrSpellShieldAp = "mr_spell_shield_ap";
    public const string ReasonMrMagicShieldAd = "mr_magic_shield_ad";
    public const string ReasonMrAttackSpeedAd = "mr_attack_speed_ad";
    public const string ReasonMrTenacityBoots = "mr_tenacity_boots";
    public const string ReasonMagicDamageReduction = "magic_damage_reduction";
    public const string ReasonArmorStasisAp = "armor_stasis_ap";
    public const string ReasonArmorThornsCheap = "armor_thorns_cheap";
    public const string ReasonArmorSlowAttackersTank = "armor_slow_attackers_tank";
    public const string ReasonArmorSlowAttackSpeedTank = "armor_slow_attack_speed_tank";
    public const string ReasonMagicPenPercentAp = "magic_pen_percent_ap";
    public const string ReasonArmorPenPercentAd = "armor_pen_percent_ad";
    public const string ReasonPercentHealthLifestealAd = "percent_health_lifesteal_ad";
    public const string ReasonRevealInvisible = "reveal_invisible";
    public const string ReasonControlWard = "control_ward";

    /// <summary>
    /// The order inside each array is the order items are offered for that trait. An id may sit
    /// under several traits (3076 under heal and ad, 3111 under cc and ap). Only the first
    /// occurrence reached survives deduplication, and it keeps that entry's ReasonKey.
    /// </summary>
    private static readonly Dictionary<string, CounterItemDef[]> _traitAdvice = new()
    {
        // Enemy healing / lifesteal -> anti-heal items.
        ["heal"] = new[]
        {
            new CounterItemDef { Id = 3076, ReasonKey = ReasonAntiHealArmorCheap },
            new CounterItemDef { Id = 3123, ReasonKey = ReasonAntiHealAd, SuitableFor = new[] { DamageClass.Ad } },
            new CounterItemDef { Id = 3033, ReasonKey = ReasonAntiHealArmorPenAd, SuitableFor = new[] { DamageClass.Ad } },
            new CounterItemDef { Id = 3165, ReasonKey = ReasonAntiHealAp, SuitableFor = new[] { DamageClass.Ap } },
        },
        // Enemy CC -> tenacity / anti-slow / cleanse.
        ["cc"] = new[]
        {
            new CounterItemDef { Id = 3111, ReasonKey = ReasonTenacityBoots },
            new CounterItemDef { Id = 3082, ReasonKey = ReasonSlowAttackersArmor },
            new CounterItemDef { Id = 3139, ReasonKey = ReasonCleanseCcAd, SuitableFor = new[] { DamageClass.Ad } },
        },
        // Enemy AP -> magic resist.
        ["ap"] = new[]
        {
            new CounterItemDef { Id = 3102, ReasonKey = ReasonMrSpellShieldAp, SuitableFor = new[] { DamageClass.Ap } },
            new CounterItemDef { Id = 3156, ReasonKey = ReasonMrMagicShieldAd, SuitableFor = new[] { DamageClass.Ad } },
            new CounterItemDef { Id = 3091, ReasonKey = ReasonMrAttackSpeedAd, SuitableFor = new[] { DamageClass.Ad } },
            new CounterItemDef { Id = 3111, ReasonKey = ReasonMrTenacityBoots },
            new CounterItemDef { Id = 3194, ReasonKey = ReasonMagicDamageReduction },
        },
        // Enemy AD -> armor.
        ["ad"] = new[]
        {
            new CounterItemDef { Id = 3157, ReasonKey = ReasonArmorStasisAp, SuitableFor = new[] { DamageClass.Ap } },
            new CounterItemDef { Id = 3076, ReasonKey = ReasonArmorThornsCheap },
            new CounterItemDef { Id = 3143, ReasonKey = ReasonArmorSlowAttackersTank, SuitableFor = new[] { DamageClass.Tank } },
            new CounterItemDef { Id = 3110, ReasonKey = ReasonArmorSlowAttackSpeedTank, SuitableFor = new[] { DamageClass.Tank } },
        },
        // Enemy tanky -> penetration + execute.
        ["tank"] = new[]
        {
            new CounterItemDef { Id = 3135, ReasonKey = ReasonMagicPenPercentAp, SuitableFor = new[] { DamageClass.Ap } },
            new CounterItemDef { Id = 3071, ReasonKey = ReasonArmorPenPercentAd, SuitableFor = new[] { DamageClass.Ad } },
            new CounterItemDef { Id = 3153, ReasonKey = ReasonPercentHealthLifestealAd, SuitableFor = new[] { DamageClass.Ad } },
        },
        // Enemy invisible/stealth -> reveal, cheaply.
        ["invisible"] = new[]
        {
            new CounterItemDef { Id = 3364, ReasonKey = ReasonRevealInvisible },
            new CounterItemDef { Id = 2055, ReasonKey = ReasonControlWard },
        },
    };

    /// <summary>
    /// Gives null for any key not listed, so callers must cope with a missing label. A new reason
    /// constant needs its own arm here or it will never get a label.
    /// </summary>
    public static string? ReasonLabel(string reasonKey) => reasonKey switch
    {
        ReasonAntiHealArmorCheap => I18n.Loc.I.T.Overlay.Advice.Reasons.AntiHealArmorCheap,
        ReasonAntiHealAd => I18n.Loc.I.T.Overlay.Advice.Reasons.AntiHealAd,
        ReasonAntiHealArmorPenAd => I18n.Loc.I.T.Overlay.Advice.Reasons.AntiHealArmorPenAd,
        ReasonAntiHealAp => I18n.Loc.I.T.Overlay.Advice.Reasons.AntiHealAp,
        ReasonTenacityBoots => I18n.Loc.I.T.Overlay.Advice.Reasons.TenacityBoots,
        ReasonSlowAttackersArmor => I18n.Loc.I.T.Overlay.Advice.Reasons.SlowAttackersArmor,
        ReasonCleanseCcAd => I18n.Loc.I.T.Overlay.Advice.Reasons.CleanseCcAd,
        ReasonMrSpellShieldAp => I18n.Loc.I.T.Overlay.Advice.Reasons.MrSpellShieldAp,
        ReasonMrMagicShieldAd => I18n.Loc.I.T.Overlay.Advice.Reasons.MrMagicShieldAd,
        ReasonMrAttackSpeedAd => I18n.Loc.I.T.Overlay.Advice.Reasons.MrAttackSpeedAd,
        ReasonMrTenacityBoots => I18n.Loc.I.T.Overlay.Advice.Reasons.MrTenacityBoots,
        ReasonMagicDamageReduction => I18n.Loc.I.T.Overlay.Advice.Reasons.MagicDamageReduction,
        ReasonArmorStasisAp => I18n.Loc.I.T.Overlay.Advice.Reasons.ArmorStasisAp,
        ReasonArmorThornsCheap => I18n.Loc.I.T.Overlay.Advice.Reasons.ArmorThornsCheap,
        ReasonArmorSlowAttackersTank => I18n.Loc.I.T.Overlay.Advice.Reasons.ArmorSlowAttackersTank,
        ReasonArmorSlowAttackSpeedTank => I18n.Loc.I.T.Overlay.Advice.Reasons.ArmorSlowAttackSpeedTank,
        ReasonMagicPenPercentAp => I18n.Loc.I.T.Overlay.Advice.Reasons.MagicPenPercentAp,
        ReasonArmorPenPercentAd => I18n.Loc.I.T.Overlay.Advice.Reasons.ArmorPenPercentAd,
        ReasonPercentHealthLifestealAd => I18n.Loc.I.T.Overlay.Advice.Reasons.PercentHealthLifestealAd,
        ReasonRevealInvisible => I18n.Loc.I.T.Overlay.Advice.Reasons.RevealInvisible,
        ReasonControlWard => I18n.Loc.I.T.Overlay.Advice.Reasons.ControlWard,
        _ => null
    };

    /// <summary>
    /// Traits are added in a fixed order: ad, ap, tank, cc, heal, invisible. GetAdvice walks them
    /// in that order, which decides the reason shown for shared ids. For an AD enemy that heals,
    /// 3076 is reached through "ad" first, so it is labelled with the thorns reason rather than the
    /// anti-heal one. Mixed adds both ad and ap. Tank adds only tank, so a tank enemy triggers no
    /// armor or magic-resist advice.
    /// </summary>
    private static List<string> EnemyThreats(string enemyChampion)
    {
        var profile = ChampionClassifier.Classify(enemyChampion);
        var threats = new List<string>();
        if (profile.Damage == DamageClass.Ad || profile.Damage == DamageClass.Mixed) threats.Add("ad");
        if (profile.Damage == DamageClass.Ap || profile.Damage == DamageClass.Mixed) threats.Add("ap");
        if (profile.Damage == DamageClass.Tank) threats.Add("tank");
        // The flags are compared with == true, so only an explicit true adds the trait.
        if (profile.HasCc == true) threats.Add("cc");
        if (profile.HasHeal == true) threats.Add("heal");
        if (profile.IsInvisible == true) threats.Add("invisible");
        return threats;
    }

    /// <summary>
    /// Unrestricted items, and any item when the local class is Unknown, pass. A Mixed local passes
    /// any item marked for Ad or Ap. Any other local class needs an exact match. For example, item
    /// 3143 (Tank only) is rejected for an Ad local.
    /// </summary>
    private static bool IsSuitable(CounterItemDef def, DamageClass local)
    {
        if (def.SuitableFor.Length == 0 || local == DamageClass.Unknown) return true;
        if (local == DamageClass.Mixed)
            return def.SuitableFor.Any(s => s == DamageClass.Ad || s == DamageClass.Ap);
        return def.SuitableFor.Contains(local);
    }

    /// <summary>Deduplicated, relevance-filtered counter items for the detected enemy team.</summary>
    public static List<ItemAdvice> GetAdvice(List<string> enemyChampions, string localChampion)
    {
        // Resolves the name to its canonical form, falling back to the raw input when no match is
        // found. An empty name gives Unknown, which lets every definition through IsSuitable.
        string canonical = ChampionService.GetByName(localChampion)?.Name ?? localChampion;
        DamageClass local = string.IsNullOrEmpty(canonical)
            ? DamageClass.Unknown
            : ChampionClassifier.Classify(canonical).Damage;

        var advice = new List<ItemAdvice>();
        // Item ids already offered, shared across all enemies, so each item appears at most once
        // and is credited to the first enemy that produced it.
        var seen = new HashSet<int>();

        foreach (var enemy in enemyChampions)
        {
            foreach (var threat in EnemyThreats(enemy))
            {
                // Guards against a trait string that has no table entry; such a trait is skipped.
                if (!_traitAdvice.TryGetValue(threat, out var defs)) continue;
                foreach (var def in defs)
                {
                    // The seen check comes first, so an item already offered is never re-evaluated
                    // for suitability.
                    if (seen.Contains(def.Id) || !IsSuitable(def, local)) continue;
                    // Linear search of the live item list for each candidate definition.
                    var item = DDragonItemService.Items.FirstOrDefault(i => i.Id == def.Id);
                    if (item == null) continue; // not tradeable in the current patch
                    // The id is marked seen only once the item is found and added, so a skipped
                    // candidate can still be offered later through another trait's entry.
                    seen.Add(def.Id);
                    advice.Add(new ItemAdvice { Item = item, ReasonKey = def.ReasonKey, ForChampion = enemy });
                }
            }
        }
        // An empty enemy list, or enemies with no matching traits, gives an empty list. Order
        // follows the enemy order, then trait order, then table order.
        return advice;
    }
}
