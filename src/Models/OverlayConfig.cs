/*
 * Holds on/off switches for the in-game overlay's timers and panels; each defaults to on except
 * the timeline view, and Clone gives an independent copy.
 */
namespace Logiciel_Assistant_LOL.Models;

public class OverlayConfig
{
    public bool ShowObjectiveTimers { get; set; } = true;
    public bool ShowBaronTimer { get; set; } = true;
    public bool ShowHeraldTimer { get; set; } = true;
    public bool ShowVoidgrubTimer { get; set; } = true;
    public bool ShowDrakeTimer { get; set; } = true;
    public bool ShowDrakeScore { get; set; } = true;
    public bool ShowBaronBuff { get; set; } = true;
    public bool ShowElderBuff { get; set; } = true;
    public bool ShowEnemyTracker { get; set; } = true;
    public bool ShowGoldDiff { get; set; } = true;
    public bool ShowStatsPanel { get; set; } = true;
    public bool ShowTodoPanel { get; set; } = true;
    public bool ShowSpellDamage { get; set; } = true;
    public bool UseTimelineView { get; set; } = false; // false = compact, true = timeline
    public bool ShowPathMinimap { get; set; } = true;
    public bool ShowPathList { get; set; } = true;
    public bool ShowItemBuild { get; set; } = true;
    public bool ShowInhibTimers { get; set; } = true;
    public bool ShowNexusTurretTimers { get; set; } = true;
    public bool ShowComebackPanel { get; set; } = true;
    /// <summary>
    /// MemberwiseClone makes a shallow copy, which copies every setting here because all properties
    /// are bool values, so editing the clone leaves the original unchanged.
    /// </summary>
    public OverlayConfig Clone() => (OverlayConfig)MemberwiseClone();
}
