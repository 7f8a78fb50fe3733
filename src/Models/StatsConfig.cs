/*
 * Toggles which player statistics are shown; vision score and enemy comparison start off, all
 * others on.
 */
namespace Logiciel_Assistant_LOL.Models;

public class StatsConfig
{
    public bool ShowCS { get; set; } = true;
    public bool ShowCSPerMin { get; set; } = true;
    public bool ShowGoldPerMin { get; set; } = true;
    public bool ShowKDA { get; set; } = true;
    public bool ShowVisionScore { get; set; } = false;
    public bool ShowLevel { get; set; } = true;
    public bool CompareWithEnemy { get; set; } = false;
}
