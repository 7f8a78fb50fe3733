namespace Logiciel_Assistant_LOL.Models;

/// <summary>Buff actif sur l'équipe ayant tué l'Ancien Dragon.</summary>
public class ElderBuffState
{
    public bool ElderActive { get; set; }

    /// <summary>
    /// Game time (s) de la mort de l'Ancien, base du calcul du temps restant.
    /// </summary>
    public double ElderKillTime { get; set; }

    public string KillerTeam { get; set; } = string.Empty;

    public double BuffDuration { get; set; } = 150.0;

    public List<ElderBuffPlayer> Players { get; set; } = new();

    /// <summary>
    /// Never negative. With the default 150 s, a kill at 1800 leaves 50 s at 1900 and expires at
    /// 1950.
    /// </summary>
    public double TimeLeft(double gameTime) => Math.Max(0, ElderKillTime + BuffDuration - gameTime);
    public bool   IsExpired(double gameTime) => TimeLeft(gameTime) <= 0;
}

public class ElderBuffPlayer
{
    public string ChampionName { get; set; } = string.Empty;

    public bool   HasBuff      { get; set; } = true;

    public double BuffEndTime  { get; set; }
    public string IconUrl      { get; set; } = string.Empty;
}
