/*
 * Tracks one enemy cooldown against the wall clock. TimeLeft stays null until UsedAt is set, then
 * counts down from Cooldown and stops at zero. The border and label references let that countdown
 * be drawn over the icon.
 */
using System.Windows.Controls;

namespace Logiciel_Assistant_LOL.Models;

public class EnemySummoner
{
    public string SpellName { get; set; } = string.Empty;
    public int Cooldown { get; set; }
    public DateTime? UsedAt { get; set; } = null;
    public double? TimeLeft => UsedAt == null
        ? null
        : Math.Max(0, Cooldown - (DateTime.Now - UsedAt.Value).TotalSeconds);

    public bool IsOnCooldown => TimeLeft is > 0;

    public string IconPath { get; set; } = string.Empty;

    // Référence au Border overlay sur l'icône et au label du timer
    public Border OverlayBorder { get; set; }
    public TextBlock TimerLabel { get; set; }
}
