/*
 * Holds one enemy's identity, champion and lane, plus three cooldown trackers: two summoner spells
 * and the ultimate, each a fresh EnemySummoner.
 */
namespace Logiciel_Assistant_LOL.Models;

public class EnemyPlayer
{
    public string SummonerName { get; set; } = string.Empty;
    public string ChampionName { get; set; } = string.Empty;
    public string ChampionKey { get; set; } = string.Empty;
    public string ChampionIconPath { get; set; } = string.Empty;
    public string Position { get; set; } = string.Empty;

    public EnemySummoner Spell1 { get; set; } = new();
    public EnemySummoner Spell2 { get; set; } = new();
    public EnemySummoner Ultimate { get; set; } = new();
}
