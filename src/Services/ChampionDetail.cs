namespace Logiciel_Assistant_LOL.Services;

/// <summary>Fiche complète d'un champion (Data Dragon champion/{id}.json).</summary>
public class ChampionDetail
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Title { get; set; } = "";
    /// <summary>Type de ressource (Mana, Énergie, …).</summary>
    public string Partype { get; set; } = "";
    public string SplashUrl { get; set; } = "";
    public string Lore { get; set; } = "";
    public int Attack { get; set; }
    public int Defense { get; set; }
    public int Magic { get; set; }
    public int Difficulty { get; set; }
    public Dictionary<string, double> Stats { get; set; } = new();
    /// <summary>Passif (P) puis Q, W, E, R.</summary>
    public List<ChampionSpell> Spells { get; set; } = new();
    public List<ChampionSkin> Skins { get; set; } = new();
    public List<string> AllyTips { get; set; } = new();
    public List<string> EnemyTips { get; set; } = new();
}

/// <summary>Un sort de champion ; Description est le HTML de Data Dragon.</summary>
public class ChampionSpell
{
    /// <summary>"P", "Q", "W", "E" ou "R".</summary>
    public string Slot { get; set; } = "";
    public string Name { get; set; } = "";
    public string ImageUrl { get; set; } = "";
    public string Description { get; set; } = "";
    public string Cooldown { get; set; } = "";
    public string Cost { get; set; } = "";
    public string Range { get; set; } = "";
}
