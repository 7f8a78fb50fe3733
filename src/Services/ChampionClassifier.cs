/*
 * Builds a ChampionProfile for a champion from its role tags, plus two hand-written lookup tables
 * keyed case-insensitively by champion name. The damage class comes from a per-champion override
 * if there is one, otherwise from the tags in a fixed order of checks. Frontline status comes only
 * from the "Tank" tag. The cc, heal, engage and invisibility flags are set only for champions
 * listed in the supplement table. The name-only overload first fetches tags through
 * ChampionService.GetByName.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// The four nullable flags stay null for champions missing from the supplement table, so null means
/// unknown rather than false.
/// </summary>
public class ChampionProfile
{
    public string Champion { get; set; } = "";
    public IReadOnlyList<string> Tags { get; set; } = Array.Empty<string>();
    public DamageClass Damage { get; set; } = DamageClass.Unknown;

    public bool IsFrontline { get; set; }

    public bool? HasCc { get; set; }

    public bool? HasHeal { get; set; }

    public bool? HasEngage { get; set; }

    public bool? IsInvisible { get; set; }
}

public static class ChampionClassifier
{
    /// <summary>
    /// Lists the abilities each champion has that the tags cannot express. A listed champion gets
    /// true for each flag present and explicit false for every other flag.
    /// </summary>
    private static readonly Dictionary<string, string[]> _supplement = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Soraka"] = new[] { "heal" },
        ["Yuumi"] = new[] { "heal" },
        ["Sona"] = new[] { "heal", "cc" },
        ["Nami"] = new[] { "heal", "cc" },
        ["Lulu"] = new[] { "heal", "cc" },
        ["Seraphine"] = new[] { "heal", "cc" },
        ["Taric"] = new[] { "heal", "cc" },
        ["Aatrox"] = new[] { "heal" },
        ["Vladimir"] = new[] { "heal" },
        ["Warwick"] = new[] { "heal", "cc", "engage" },
        ["Sylas"] = new[] { "heal", "cc" },
        ["Fiddlesticks"] = new[] { "heal", "cc" },

        ["Leona"] = new[] { "cc", "engage" },
        ["Nautilus"] = new[] { "cc", "engage" },
        ["Malphite"] = new[] { "cc", "engage" },
        ["Amumu"] = new[] { "cc", "engage" },
        ["Sejuani"] = new[] { "cc", "engage" },
        ["Zac"] = new[] { "cc", "engage" },
        ["Ornn"] = new[] { "cc", "engage" },
        ["Alistar"] = new[] { "cc", "engage" },
        ["Rell"] = new[] { "cc", "engage" },
        ["Morgana"] = new[] { "cc" },
        ["Lissandra"] = new[] { "cc", "engage" },
        ["Thresh"] = new[] { "cc", "engage" },
        ["Blitzcrank"] = new[] { "cc", "engage" },
        ["Ashe"] = new[] { "cc", "engage" },
        ["Lux"] = new[] { "cc" },
        ["Jhin"] = new[] { "cc" },

        ["Zed"] = new[] { "invisible" },
        ["Talon"] = new[] { "invisible" },
        ["Akali"] = new[] { "invisible" },
        ["Evelynn"] = new[] { "invisible" },
        ["Shaco"] = new[] { "invisible" },
        ["Twitch"] = new[] { "invisible" },
        ["Kha'Zix"] = new[] { "invisible" },
        ["Vayne"] = new[] { "invisible" },
        ["Wukong"] = new[] { "invisible" }
    };

    /// <summary>
    /// Forces a damage class for these champions. DeriveDamage checks it before any tag, so their
    /// tags never decide their damage.
    /// </summary>
    private static readonly Dictionary<string, DamageClass> _damageOverride = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Akali"] = DamageClass.Ap,
        ["Fizz"] = DamageClass.Ap,
        ["Ekko"] = DamageClass.Ap,
        ["Gwen"] = DamageClass.Ap,
        ["Kennen"] = DamageClass.Ap,
        ["Diana"] = DamageClass.Ap,
    };

    public static ChampionProfile Classify(string championName, IReadOnlyList<string> tags, string partype = "")
    {
        // Null tags become an empty list, so every later HasTag call runs over an empty sequence
        // and nothing is derived from tags.
        var tagsList = tags ?? Array.Empty<string>();

        var profile = new ChampionProfile
        {
            Champion = championName,
            Tags = tagsList,
            Damage = DeriveDamage(championName, tagsList, partype),
            IsFrontline = HasTag(tagsList, "Tank"),
        };

        // Only champions in the supplement table get their flags set. For example, "Leona" gets
        // HasCc and HasEngage true and HasHeal and IsInvisible false.
        if (_supplement.TryGetValue(championName, out var flags))
        {
            profile.HasCc = flags.Contains("cc");
            profile.HasHeal = flags.Contains("heal");
            profile.HasEngage = flags.Contains("engage");
            profile.IsInvisible = flags.Contains("invisible");
        }

        return profile;
    }

    public static ChampionProfile Classify(string championName)
    {
        var data = ChampionService.GetByName(championName);
        // If no champion data is found, empty tags are used, so the damage class comes only from
        // the override table or is Unknown.
        return Classify(championName, data?.Tags ?? new List<string>(), "");
    }

    /// <summary>
    /// Tag matching ignores case, so "tank" and "Tank" both count.
    /// </summary>
    private static bool HasTag(IReadOnlyList<string> tags, string tag)
        => tags.Any(x => string.Equals(x, tag, StringComparison.OrdinalIgnoreCase));

    private static DamageClass DeriveDamage(string name, IReadOnlyList<string> tags, string partype)
    {
        if (_damageOverride.TryGetValue(name, out var ov)) return ov;

        bool mage = HasTag(tags, "Mage");
        bool marksman = HasTag(tags, "Marksman");
        bool assassin = HasTag(tags, "Assassin");
        bool fighter = HasTag(tags, "Fighter");
        bool tank = HasTag(tags, "Tank");

        // The order of checks decides ties. ["Mage","Fighter"] gives Mixed, but
        // ["Assassin","Mage"] gives Ap because assassin is not part of the Mixed test. Tank is
        // reached only when none of the four damage tags are present.
        if (mage && (marksman || fighter)) return DamageClass.Mixed;
        if (mage) return DamageClass.Ap;
        if (marksman) return DamageClass.Ad;
        if ((fighter || assassin)) return DamageClass.Ad;
        if (tank) return DamageClass.Tank;

        return DamageClass.Unknown;
    }
}
