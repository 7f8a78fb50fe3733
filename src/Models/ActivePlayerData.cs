/*
 * Plain data holders for the live game view: the active player's stats, a spell's per-rank tables,
 * and a champion's display and link fields. SpellData's methods turn a rank and stat values into
 * damage, cooldown and cost. They read only their own lists and the numbers passed in, so callers
 * must supply values such as those in ActivePlayerData.
 */
namespace Logiciel_Assistant_LOL.Models;

/// <summary>
/// Statistiques du joueur actif.
/// </summary>
public class ActivePlayerData
{
    public int Level { get; set; }
    public double AbilityPower { get; set; }
    public double AttackDamage { get; set; }
    public double BonusAD { get; set; }
    public double AbilityHaste { get; set; }
    public double MaxHealth { get; set; }
    public double CurrentGold { get; set; }
}

public class SpellData
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public List<double> Damage { get; set; } = new();
    public List<(string Stat, double Ratio)> Ratios { get; set; } = new();
    public List<double> Cost { get; set; } = new();
    public List<double> Cooldown { get; set; } = new();
    public int MaxRank { get; set; } = 5;
    public double BonusAD { get; set; } = 0;
    public string VarsDebug { get; set; } = "";
    

    public double GetDamage(int rank, double ap, double ad, double bonusAD, double maxHP)
    {
        if (Damage.Count == 0) return 0;
        // A single-rank spell always reads the first entry; otherwise the rank is clamped into the
        // list, so rank 0 uses the first value and a rank past the end uses the last.
        int idx = MaxRank == 1 ? 0 : Math.Clamp(rank - 1, 0, Damage.Count - 1);
        double dmg = Damage[idx];
        foreach (var (variable, ratio) in Ratios)
        {
            dmg += variable switch
            {
                "@AbilityPower@" => ap * ratio,
                "@AttackDamage@" => ad * ratio,
                "@BonusAttackDamage@" => bonusAD * ratio,
                "@MaxHealth@" => maxHP * ratio,
                _ => 0
            };
        }
        return dmg;
    }

    public double GetCooldown(int rank, double abilityHaste)
    {
        if (rank <= 0 || Cooldown.Count == 0) return 0;
        int idx = Math.Min(rank - 1, Cooldown.Count - 1);
        // Ability haste divides the base: a 10 s cooldown with 50 haste gives 10 / 1.5 = 6.67,
        // rounded to 6.7.
        return Math.Round(Cooldown[idx] / (1 + abilityHaste / 100.0), 1);
    }

    public double GetCost(int rank)
    {
        if (rank <= 0 || Cost.Count == 0) return 0;
        int idx = Math.Min(rank - 1, Cost.Count - 1);
        return Cost[idx];
    }
} // fin classe SpellData

public class Champion
{
    public int Id { get; set; }

    /// <summary>Nom du champion tel qu'affiché.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>URL absolue de l'icône.</summary>
    public string IconUrl { get; set; } = string.Empty;

    /// <summary>URL absolue de la page champion.</summary>
    public string PageUrl { get; set; } = string.Empty;
}
