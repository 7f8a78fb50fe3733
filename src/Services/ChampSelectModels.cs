using System.Collections.Generic;
using System.Linq;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Un rôle de l'équipe avec son état de remplissage.
/// </summary>
public class RoleSlot
{
    public string Role { get; set; } = "";
    public string Icon { get; set; } = "";
    public bool Filled { get; set; }

    /// <summary>Champion occupant le rôle, si connu.</summary>
    public string? FilledBy { get; set; }

    /// <summary>Champions suggérés tant que le rôle est libre.</summary>
    public List<string> Suggestions { get; set; } = new();
}

/// <summary>
/// Un besoin de composition identifié, avec des suggestions. Le libellé est résolu dans
/// la langue active via ChampionAdviceService.NeedLabel(Category).
/// </summary>
public class CompNeed
{
    public string Category { get; set; } = "";

    public string Icon { get; set; } = "";

    /// <summary>Champions suggérés, hors champions déjà pickés par l'équipe.</summary>
    public List<string> SuggestedChampions { get; set; } = new();

    /// <summary>
    /// Vrai quand des champions de la compo ont des traits non identifiés — ils pourraient
    /// couvrir ce besoin, donc on signale l'incertitude.
    /// </summary>
    public bool Uncertain { get; set; }
}

/// <summary>
/// Synthèse de la compo de l'équipe à partir des champions déjà choisis.
/// </summary>
public class CompProfile
{
    public int PickCount { get; set; }
    public int Ad { get; set; }
    public int Ap { get; set; }
    public int Tank { get; set; }
    public int Mixed { get; set; }

    /// <summary>Champions sans type de dégâts connu.</summary>
    public int UnknownDamage { get; set; }

    public int Frontline { get; set; }

    /// <summary>Champions apportant du CC (1 point par champion, pas par ability).</summary>
    public int Cc { get; set; }
    public int Heal { get; set; }
    public int Engage { get; set; }

    /// <summary>
    /// Champions dont aucun trait (CC, heal, engage, invisibilité) n'est identifié.
    /// </summary>
    public int UnknownTraitChamps { get; set; }

    public List<CompNeed> Needs { get; set; } = new();
}

/// <summary>
/// Analyse de votre équipe en champ de sélection : slots de rôle remplis/vides + profil de compo.
/// </summary>
public class TeamAnalysis
{
    /// <summary>Faux quand aucun rôle n'est assigné — les <see cref="Roles"/> restent alors vides.</summary>
    public bool HasRoleData { get; set; }

    public List<RoleSlot> Roles { get; set; } = new();

    public CompProfile Comp { get; set; } = new();

    /// <summary>Sous-ensemble des Roles actuellement libres.</summary>
    public List<RoleSlot> OpenRoles => Roles.Where(r => !r.Filled).ToList();
}

/// <summary>
/// Calcule rôles + besoins de compo à partir des picks de l'équipe et de la classification
/// des champions. Entièrement local : aucun appel réseau.
/// </summary>
public static class ChampionAdviceService
{
    // Clés stables des besoins (indépendantes de la langue : NeedLabel les traduit
    // dans la langue active).
    public const string NeedFrontline = "frontline";
    public const string NeedMagicDamage = "ap";
    public const string NeedPhysicalDamage = "ad";
    public const string NeedCrowdControl = "cc";
    public const string NeedEngage = "engage";

    private static readonly (string Role, string Icon)[] _canonicalRoles =
    {
        ("top", "⚔️"),
        ("jungle", "🌿"),
        ("middle", "✨"),
        ("bottom", "🏹"),
        ("utility", "💚"),
    };

    private static readonly Dictionary<string, string[]> _roleSuggestions = new(System.StringComparer.OrdinalIgnoreCase)
    {
        { "top", new[] { "Malphite", "Ornn", "Sion", "Shen", "Aatrox", "Garen" } },
        { "jungle", new[] { "Sejuani", "Zac", "Amumu", "Vi", "Lee Sin", "Viego" } },
        { "middle", new[] { "Ahri", "Orianna", "Syndra", "Viktor", "Lux", "Yasuo" } },
        { "bottom", new[] { "Jinx", "Caitlyn", "Kai'Sa", "Ashe", "Ezreal", "Jhin" } },
        { "utility", new[] { "Leona", "Nautilus", "Thresh", "Lulu", "Nami", "Soraka" } }
    };

    private static readonly Dictionary<string, string[]> _needSuggestions = new(System.StringComparer.OrdinalIgnoreCase)
    {
        { NeedFrontline, new[] { "Malphite", "Ornn", "Sejuani", "Zac", "Amumu", "Sion", "Leona", "Nautilus" } },
        { NeedMagicDamage, new[] { "Lux", "Syndra", "Orianna", "Viktor", "Ahri", "Veigar", "Xerath" } },
        { NeedPhysicalDamage, new[] { "Jinx", "Caitlyn", "Kai'Sa", "Ashe", "Ezreal", "Jhin", "Zed" } },
        { NeedCrowdControl, new[] { "Leona", "Nautilus", "Malphite", "Amumu", "Sejuani", "Ashe", "Morgana" } },
        { NeedEngage, new[] { "Malphite", "Nautilus", "Amumu", "Sejuani", "Leona", "Ornn" } },
    };

    public static TeamAnalysis Analyze(List<ChampSelectPick> myTeam)
    {
        // Seuls les slots avec un champion choisi comptent dans la compo.
        var picked = myTeam.Where(p => !string.IsNullOrEmpty(p.ChampionName)).ToList();
        var pickedNames = picked.Select(p => p.ChampionName!).ToList();

        var analysis = new TeamAnalysis
        {
            HasRoleData = myTeam.Any(p => !string.IsNullOrEmpty(p.AssignedPosition)),
            Comp = BuildComp(picked, pickedNames)
        };

        if (analysis.HasRoleData)
        {
            analysis.Roles = BuildRoles(myTeam, pickedNames);
        }

        return analysis;
    }

    private static List<RoleSlot> BuildRoles(List<ChampSelectPick> myTeam, List<string> pickedNames)
    {
        var slots = new List<RoleSlot>();

        foreach (var (role, icon) in _canonicalRoles)
        {
            var occupant = myTeam.FirstOrDefault(p => string.Equals(p.AssignedPosition, role, System.StringComparison.OrdinalIgnoreCase));
            bool filled = occupant != null && !string.IsNullOrEmpty(occupant.ChampionName);

            var slot = new RoleSlot { Role = role, Icon = icon, Filled = filled };

            if (filled)
            {
                slot.FilledBy = occupant!.ChampionName;
            }
            else if (_roleSuggestions.TryGetValue(role, out var suggestions))
            {
                // Les champions déjà pickés par l'équipe sont exclus des suggestions.
                slot.Suggestions = suggestions
                    .Where(c => !pickedNames.Contains(c, System.StringComparer.OrdinalIgnoreCase))
                    .Take(4)
                    .ToList();
            }

            slots.Add(slot);
        }

        return slots;
    }

    private static CompProfile BuildComp(List<ChampSelectPick> picked, List<string> pickedNames)
    {
        var comp = new CompProfile { PickCount = picked.Count };

        foreach (var p in picked)
        {
            var profile = ChampionClassifier.Classify(p.ChampionName);

            switch (profile.Damage)
            {
                case DamageClass.Ad: comp.Ad++; break;
                case DamageClass.Ap: comp.Ap++; break;
                case DamageClass.Tank: comp.Tank++; break;
                case DamageClass.Mixed: comp.Mixed++; break;
                default: comp.UnknownDamage++; break;
            }

            if (profile.IsFrontline) comp.Frontline++;
            if (profile.HasCc == true) comp.Cc++;
            if (profile.HasHeal == true) comp.Heal++;
            if (profile.HasEngage == true) comp.Engage++;

            // Aucun trait identifié : le champion rend les besoins CC/engage incertains.
            if (profile.HasCc == null && profile.HasHeal == null && profile.HasEngage == null && profile.IsInvisible == null)
            {
                comp.UnknownTraitChamps++;
            }
        }

        comp.Needs = BuildNeeds(comp, pickedNames);

        return comp;
    }

    /// <summary>
    /// "2 AD · 1 AP · 1 Tank" — phrase courte du profil de dégâts pour la card Composition.
    /// Omet les catégories à 0 ; format localisé avec pluralisation.
    /// </summary>
    public static string BuildDamageSummary(CompProfile c)
    {
        var L = I18n.Loc.I.T.ChampSelect.Comp;
        var parts = new List<string>();
        if (c.Ad > 0) parts.Add($"{c.Ad} AD");
        if (c.Ap > 0) parts.Add($"{c.Ap} AP");
        if (c.Mixed > 0) parts.Add(string.Format(I18n.Loc.I.Plural(c.Mixed, L.MixedOne, L.MixedOther), c.Mixed));
        if (c.Tank > 0) parts.Add(string.Format(I18n.Loc.I.Plural(c.Tank, L.TankOne, L.TankOther), c.Tank));
        if (c.UnknownDamage > 0) parts.Add(string.Format(I18n.Loc.I.Plural(c.UnknownDamage, L.UnclassifiedOne, L.UnclassifiedOther), c.UnknownDamage));
        return parts.Count > 0 ? string.Join(" · ", parts) : "—";
    }

    /// <summary>Libellé centralisé d'un besoin (frontline, ap, ad, cc, engage) dans la langue active.</summary>
    public static string NeedLabel(string category)
    {
        var N = I18n.Loc.I.T.ChampSelect.Needs;
        return category switch
        {
            NeedFrontline => N.Frontline,
            NeedMagicDamage => N.MagicDamage,
            NeedPhysicalDamage => N.PhysicalDamage,
            NeedCrowdControl => N.CrowdControl,
            NeedEngage => N.Engage,
            _ => category
        };
    }

    private static List<CompNeed> BuildNeeds(CompProfile c, List<string> pickedNames)
    {
        var needs = new List<CompNeed>();

        // Pas de verdict tant que l'équipe est vide.
        if (c.PickCount == 0) return needs;

        if (c.Frontline == 0 && c.Tank == 0)
            needs.Add(MakeNeed(NeedFrontline, "🛡️", pickedNames));

        if (c.Ap == 0 && c.Mixed == 0 && c.PickCount >= 2)
            needs.Add(MakeNeed(NeedMagicDamage, "✨", pickedNames));

        if (c.Ad == 0 && c.Mixed == 0 && c.PickCount >= 2)
            needs.Add(MakeNeed(NeedPhysicalDamage, "🗡️", pickedNames));

        // Au moins 2 champions CC ; incertain tant que des traits restent inconnus.
        if (c.Cc < 2)
            needs.Add(MakeNeed(NeedCrowdControl, "🔗", pickedNames, uncertain: c.UnknownTraitChamps > 0));

        // Engage : évalué seulement à partir de 3 picks.
        if (c.Engage == 0 && c.PickCount >= 3)
            needs.Add(MakeNeed(NeedEngage, "🚀", pickedNames, uncertain: c.UnknownTraitChamps > 0));

        return needs;
    }

    private static CompNeed MakeNeed(string cat, string icon, List<string> pickedNames, bool uncertain = false)
    {
        List<string> suggestions = _needSuggestions.TryGetValue(cat, out var curated)
            ? curated.Where(c => !pickedNames.Contains(c, System.StringComparer.OrdinalIgnoreCase)).Take(5).ToList()
            : new List<string>();

        return new CompNeed { Category = cat, Icon = icon, SuggestedChampions = suggestions, Uncertain = uncertain };
    }

    /// <summary>
    /// Phrase de verdict compréhensible au premier coup d'œil. Distingue l'incertitude
    /// (traits de certains picks pas encore identifiés) d'un vrai problème confirmé.
    /// </summary>
    public static string BuildVerdict(TeamAnalysis analysis)
    {
        var L = I18n.Loc.I.T.ChampSelect.Verdict;
        if (analysis.Comp.PickCount == 0)
            return L.NoPick;

        var confirmed = analysis.Comp.Needs.Where(n => !n.Uncertain).Select(n => NeedLabel(n.Category)).ToList();

        if (confirmed.Count > 0)
            return string.Format(L.Missing, string.Join(", ", confirmed));

        if (analysis.Comp.Needs.Count > 0)
            return L.Uncertain;

        return L.Balanced;
    }
}
