using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Logiciel_Assistant_LOL.Services;
using static Logiciel_Assistant_LOL.Services.RiotService;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>
/// Left Joueurs tab, mode “By match” — evaluates the achievements of each pellet of a match
/// (MVP, Ace, dominant categories…) from the already fetched data: no extra API
/// call. Pure logic = testable without WPF.
///
/// Convenience badges relative to the match (MVP/Ace/MVP damage/Farmer…).
/// </summary>
public static class MatchBadges
{
    /// <summary>Badge kinds — clé neutre (info-bulle); le LIBELLÉ
    /// vient des dépôts i18n.</summary>
    public enum Kind { Mvp, Ace, TopDamage, TopKills, Farm, Gold, Vision, Tank, Cleaner, Kills15, Triple }

    /// <summary>A badge earned by a participant, with its label.</summary>
    public sealed record Badge(Kind Kind, string Label);

    /// <summary>Entry of the relevant group des dépôts i18n `stats.badges.*` (un badge
    /// porte son libellé ET sa description).</summary>
    static I18n.StatsBadgeDict Entry(Kind kind)
    {
        var b = I18n.Loc.I.T.Stats.Badges;
        return kind switch
        {
            Kind.Mvp => b.Mvp, Kind.Ace => b.Ace, Kind.TopDamage => b.TopDamage,
            Kind.TopKills => b.TopKills, Kind.Farm => b.Farm, Kind.Gold => b.Gold,
            Kind.Vision => b.Vision, Kind.Tank => b.Tank, Kind.Cleaner => b.Cleaner,
            Kind.Kills15 => b.Kills15, Kind.Triple => b.Triple,
            _ => null
        };
    }

    /// <summary>Description of the conditions (utilisée par le tooltip des pastilles).</summary>
    public static string Describe(Kind kind) => Entry(kind)?.Describe ?? "";

    /// <summary>Libellé d'un à deux mots d'un badge.</summary>
    public static string Label(Kind kind) => Entry(kind)?.Label ?? "";

    /// <summary>Computes, for each participant, the list of its earned badges.</summary>
    public static Dictionary<PostGameParticipant, List<Badge>> Compute(PostGameMatch match)
    {
        var result = new Dictionary<PostGameParticipant, List<Badge>>();
        var all = match.AllParticipants;
        // all.Max throws on an empty sequence, so this return must stay ahead of the Max calls
        // below.
        if (all.Count == 0)
            return result;
        // Every participant gets a list, even with no badges, and Add indexes result directly, so
        // skipping this seeding would throw.
        foreach (var p in all)
            result[p] = [];

        // Best returns null when a team has no participants, so the null check means no MVP or Ace
        // is given then.
        void Add(PostGameParticipant p, Kind k) { if (p != null) result[p].Add(new Badge(k, Label(k))); }
        double Max(System.Func<PostGameParticipant, double> sel)
        {
            double m = all.Max(sel);
            // A negative maximum also becomes 1, so every ratio stays finite.
            return m > 0 ? m : 1;   // nunca divide por zero quando os dados vêm vazios
        }

        var maxDmg = Max(p => p.TotalDamage);
        var maxGold = Max(p => p.Gold);
        var maxVision = Max(p => p.VisionScore);
        var maxObj = Max(p => p.DamageToObjectives);
        var maxDeaths = Max(p => p.Deaths);

        // MVP = score de contribution : kill part 34 % + poids des catégories clés
        // (dégâts joueurs 26 %, or 12 %, vision 12 %, objectifs 10 %) − penalité morte 10 %
        // (entrée normalisée par le plus haut de chaque catégorie). Tie-break : KDA, puis mort.
        double MvpScore(PostGameParticipant p)
            => 0.34 * match.KillParticipation(p)
             + 0.26 * (p.TotalDamage / maxDmg)
             + 0.12 * (p.Gold / maxGold)
             + 0.12 * (p.VisionScore / maxVision)
             + 0.10 * (p.DamageToObjectives / maxObj)
             - 0.10 * (p.Deaths / maxDeaths);

        // Example: kill participation 0.5, top damage, half the top gold, zero vision and
        // objectives, half the top deaths gives 0.17 + 0.26 + 0.06 − 0.05 = 0.44.
        PostGameParticipant Best(IEnumerable<PostGameParticipant> camp)
            => camp.OrderByDescending(MvpScore)
                   .ThenByDescending(p => p.KDA)
                   .ThenBy(p => p.Deaths)
                   .FirstOrDefault();

        // MVP = meilleur de l'équipe gagnante ; Ace = meilleur de l'équipe perdante.
        Add(Best(all.Where(p => p.Win)), Kind.Mvp);
        Add(Best(all.Where(p => !p.Win)), Kind.Ace);

        void Top(System.Func<PostGameParticipant, int> sel, Kind k)
        {
            // Ties go to fewer deaths; any remaining tie keeps participant order, since LINQ
            // ordering is stable.
            var p = all.OrderByDescending(sel).ThenBy(q => q.Deaths).FirstOrDefault();
            if (p != null && sel(p) > 0) Add(p, k);   // avec 0, personne ne mérite le badge
        }

        Top(p => p.TotalDamage, Kind.TopDamage);
        Top(p => p.Kills, Kind.TopKills);
        Top(p => p.CS, Kind.Farm);
        Top(p => p.Gold, Kind.Gold);
        Top(p => p.VisionScore, Kind.Vision);
        Top(p => p.TotalDamageTaken, Kind.Tank);
        Top(p => p.WardsKilled, Kind.Cleaner);

        // These are thresholds, not rankings, so several players can earn them and they stack with
        // the Top badges.
        foreach (var p in all)
        {
            if (p.Kills >= 15) Add(p, Kind.Kills15);
            if (p.TripleKills >= 1) Add(p, Kind.Triple);
        }

        return result;
    }
}
