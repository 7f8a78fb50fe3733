/*
 * Holds the overlay's user settings: panel positions, per-resolution dictionaries for the spell
 * panel, minimap calibration, layer offsets and measured structure points, plus minimap timer
 * styling. Static helpers act on a Settings instance passed in. They purge stale minimap data
 * behind a schema number, resolve effective timer scales and colors with fallbacks, convert
 * #RRGGBB strings and merge measured structure points. They also reset the layout while keeping a
 * one-step backup of the spell panel position. Calling ApplyMinimapPurge sets the schema to 2, so
 * NeedsMinimapPurge then reports false and the purge does not repeat.
 */
namespace Logiciel_Assistant_LOL.Services;

public class Settings
{
    /// <summary>
    /// The initializers of the layout properties are the reset values, because ApplyLayoutDefaults
    /// reads them from a fresh Settings instance; changing a default here also changes what a reset
    /// restores.
    /// </summary>
    public double TrackerLeft { get; set; } = 10.0;
    public double TrackerTop  { get; set; } = 200.0;

    /// <summary>
    /// Position du panneau "Sorts d'invoc adverses", par résolution d'interface.
    /// </summary>
    public Dictionary<string, SpellPanelPosition> SpellPanelPositions { get; set; } = [];

    /// <summary>
    /// Positions du panneau de sorts retirées par <see cref="ApplyLayoutDefaults"/>, par résolution,
    /// restaurables via <see cref="RestoreSpellPanelBackup"/>.
    /// </summary>
    public Dictionary<string, SpellPanelPosition> SpellPanelResetBackups { get; set; } = [];

    /// <summary>
    /// Calibration de la minimap, par résolution d'interface.
    /// </summary>
    public Dictionary<string, MinimapCalibration> MinimapCalibrations { get; set; } = [];

    /// <summary>
    /// Décalages manuels que l'utilisateur applique aux calques de la minimap, par clé.
    /// </summary>
    public Dictionary<string, MinimapLayerOffset> MinimapLayerOffsets { get; set; } = [];

    /// <summary>
    /// Positions mesurées des structures suivies par l'overlay. Clé première : la clé de
    /// résolution. Clé seconde : le nom de la structure. Une valeur est un
    /// <see cref="StoredStructurePoint"/> {X, Y, MeasuredAt, Score}.
    /// </summary>
    public Dictionary<string, Dictionary<string, StoredStructurePoint>> MinimapStructurePositions { get; set; } = [];

    public Dictionary<string, RunePageRewriteTarget> RunePageRewriteTargets { get; set; } = [];

    /// <summary>
    /// Orientation du bandeau d'ennemis (panneau "Comp adverse").
    /// Valeurs : "Vertical" (défaut) ou "Horizontal".
    /// </summary>
    public string EnemyTrackerOrientation { get; set; } = "Vertical";

    public double TodoPanelLeft   { get; set; } = 200.0;
    public double TodoPanelTop    { get; set; } = 200.0;
    public double StatsPanelLeft  { get; set; } = 400.0;
    public double StatsPanelTop   { get; set; } = 200.0;
    public double ComebackPanelLeft { get; set; } = 400.0;
    public double ComebackPanelTop  { get; set; } = 500.0;

    public double PathListPanelLeft { get; set; } = 100.0;
    public double PathListPanelTop  { get; set; } = 400.0;

    /// <summary>
    /// Le panneau "Scoreboard & pick adverse" a-t-il déjà été déplacé ?
    /// </summary>
    public bool PathListPanelMoved { get; set; } = false;

    public double ItemBuildPanelLeft { get; set; } = 60.0;
    public double ItemBuildPanelTop  { get; set; } = 180.0;

    public double PathMinimapPanelLeft { get; set; } = 1380.0;
    public double PathMinimapPanelTop  { get; set; } = 850.0;

    public bool HideOverlayOnScoreboardShop { get; set; } = true;

    /// <summary>
    /// Touche "rouvrir la boutique" (Paramètres > Contrôles).
    /// </summary>
    public System.Windows.Input.Key ShopToggleKey { get; set; } = System.Windows.Input.Key.Insert;

    /// <summary>
    /// Touche "retour des diffs d'or du tableau Tab" (Paramètres > Contrôles).
    /// </summary>
    public System.Windows.Input.Key GoldDiffDetailKey { get; set; } = System.Windows.Input.Key.Tab;

    /// <summary>
    /// Échelle globale des timers de la minimap.
    /// </summary>
    public double MinimapTimerScale { get; set; } = 1.0;

    /// <summary>
    /// Null means no override: ResolveMinimapTimerScales falls back to MinimapTimerScale for the
    /// inhibitor scales, but to MinimapTimerStyle.ScaleDefault for the nexus turret scales and
    /// SpellDamageScale is not read there.
    /// </summary>
    public double? InhibTimerScaleOrder { get; set; }
    public double? InhibTimerScaleChaos { get; set; }
    public double? NexusTurretTimerScaleOrder { get; set; }
    public double? NexusTurretTimerScaleChaos { get; set; }
    public double? SpellDamageScale { get; set; }

    public bool MinimapTimerColorsBySide { get; set; }
    /// <summary>
    /// Expected as "#RRGGBB". Null or any string that ParseColor rejects resolves to the side's
    /// default color.
    /// </summary>
    public string? InhibTimerColorOrder { get; set; }
    public string? InhibTimerColorChaos { get; set; }
    public string? NexusTurretTimerColorOrder { get; set; }
    public string? NexusTurretTimerColorChaos { get; set; }

    public string LastReminderDate { get; set; } = "";

    public string LastReminderPhase { get; set; } = "";

    /// <summary>
    /// Langue d'affichage de l'interface : "fr" (défaut) ou "en".
    /// </summary>
    public string Language { get; set; } = "fr";

    /// <summary>
    /// Schéma de <see cref="MinimapCalibrations"/> : en dessous de 2, les calibrations,
    /// décalages de calques et positions de structures stockés sont à purger.
    /// </summary>
    public int MinimapCalibrationSchema { get; set; }

    /// <summary>
    /// The entries are plain strings and must match the property names exactly; renaming a property
    /// does not update this list. The scalar names match the ones ApplyLayoutDefaults resets.
    /// </summary>
    internal static readonly string[] LayoutProperties =
    [
        "TrackerLeft", "TrackerTop", "EnemyTrackerOrientation",
        "TodoPanelLeft", "TodoPanelTop", "StatsPanelLeft", "StatsPanelTop",
        "ComebackPanelLeft", "ComebackPanelTop", "PathListPanelLeft", "PathListPanelTop",
        "PathListPanelMoved", "ItemBuildPanelLeft", "ItemBuildPanelTop",
        "PathMinimapPanelLeft", "PathMinimapPanelTop", "SpellPanelPositions", "SpellPanelResetBackups",
    ];

    /// <summary>
    /// Returns true only if a calibration was stored under that key.
    /// </summary>
    internal static bool RemoveMinimapCalibration(Settings target, string key)
        => target.MinimapCalibrations.Remove(key);

    /// <summary>
    /// An int property defaults to 0, so a fresh Settings instance also reports that a purge is
    /// needed.
    /// </summary>
    internal static bool NeedsMinimapPurge(Settings target)
        => target.MinimapCalibrationSchema < 2;

    /// <summary>
    /// Calibrations are removed only where the plan says Purge, but every layer offset and every
    /// structure position is removed unconditionally. One report line is returned per action.
    /// Example: an empty plan and offset keys "b" and "a" give "Aucun calibrage stocké.", then the
    /// lines for "a" and "b".
    /// </summary>
    internal static IReadOnlyList<string> ApplyMinimapPurge(Settings target, IReadOnlyList<MinimapCalibrationPurge.Decision> plan)
    {
        var lines = new List<string>();
        foreach (var decision in plan)
        {
            if (decision.Purge)
                target.MinimapCalibrations.Remove(decision.Key);
            lines.Add($"{(decision.Purge ? "PURGÉE " : "GARDÉE ")} {decision.Key} [{decision.Status}] — {decision.Reason}");
        }
        if (plan.Count == 0)
            lines.Add("Aucun calibrage stocké.");

        // ToList snapshots the keys, because removing entries while enumerating the live Keys
        // collection would throw. Ordinal ordering keeps the report order stable.
        foreach (var offsetKey in target.MinimapLayerOffsets.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList())
        {
            target.MinimapLayerOffsets.Remove(offsetKey);
            lines.Add("PURGÉ   décalage des timers " + offsetKey + " — fractions de l'ancien carré, repère changé (carte seule)");
        }

        foreach (var positionsKey in target.MinimapStructurePositions.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList())
        {
            target.MinimapStructurePositions.Remove(positionsKey);
            lines.Add("PURGÉES positions mesurées des structures " + positionsKey + " — prises dans l'ancien carré, repère changé");
        }

        // Bumping the schema marks the purge as done; leaving this out would purge again on every
        // check.
        target.MinimapCalibrationSchema = 2;
        return lines;
    }

    /// <summary>
    /// Returns true only when clamping changed the stored value, so a true result means the
    /// settings were modified.
    /// </summary>
    internal static bool NormalizeMinimapTimerScale(Settings target)
    {
        double clamped = MinimapTimerStyle.ClampScale(target.MinimapTimerScale);
        if (clamped.Equals(target.MinimapTimerScale))
            return false;
        target.MinimapTimerScale = clamped;
        return true;
    }

    /// <summary>
    /// Inhibitor scales use the per-side override, else the global MinimapTimerScale, clamped by
    /// ClampScale. Nexus turret scales ignore the global scale and use their own clamp. Example:
    /// InhibTimerScaleOrder null and MinimapTimerScale 1.0 give ClampScale(1.0).
    /// </summary>
    internal static MinimapTimerScales ResolveMinimapTimerScales(Settings s)
    {
        double inhibOrder = MinimapTimerStyle.ClampScale(s.InhibTimerScaleOrder ?? s.MinimapTimerScale);
        double inhibChaos = MinimapTimerStyle.ClampScale(s.InhibTimerScaleChaos ?? s.MinimapTimerScale);
        double nexusOrder = MinimapTimerStyle.ClampNexusTurretScale(s.NexusTurretTimerScaleOrder ?? MinimapTimerStyle.ScaleDefault);
        double nexusChaos = MinimapTimerStyle.ClampNexusTurretScale(s.NexusTurretTimerScaleChaos ?? MinimapTimerStyle.ScaleDefault);
        return new MinimapTimerScales(inhibOrder, inhibChaos, nexusOrder, nexusChaos);
    }

    /// <summary>
    /// All four colors are resolved whatever MinimapTimerColorsBySide says. The flag is only passed
    /// through. Order fields fall back to OrderDefault and Chaos fields to ChaosDefault.
    /// </summary>
    internal static MinimapTimerColors ResolveMinimapTimerColors(Settings s)
    {
        var inhibOrder = ParseColor(s.InhibTimerColorOrder) ?? MinimapTimerStyle.OrderDefault;
        var inhibChaos = ParseColor(s.InhibTimerColorChaos) ?? MinimapTimerStyle.ChaosDefault;
        var nexusOrder = ParseColor(s.NexusTurretTimerColorOrder) ?? MinimapTimerStyle.OrderDefault;
        var nexusChaos = ParseColor(s.NexusTurretTimerColorChaos) ?? MinimapTimerStyle.ChaosDefault;
        return new MinimapTimerColors(s.MinimapTimerColorsBySide, inhibOrder, inhibChaos, nexusOrder, nexusChaos);
    }

    /// <summary>
    /// Accepts exactly '#' followed by six hex digits, in either case. Example: "#FF8000" parses to
    /// 0xFF8000, and shifting gives R 255, G 128 (the byte cast keeps 0x80 of 0xFF80) and B 0.
    /// "#FFF", "FF8000" and non-hex text return null.
    /// </summary>
    internal static System.Windows.Media.Color? ParseColor(string? hex)
    {
        if (hex == null || hex.Length != 7 || hex[0] != '#')
            return null;
        if (!int.TryParse(hex.AsSpan(1), System.Globalization.NumberStyles.AllowHexSpecifier,
                System.Globalization.CultureInfo.InvariantCulture, out int rgb))
            return null;
        return System.Windows.Media.Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
    }

    /// <summary>
    /// Inverse of ParseColor: it drops alpha and writes uppercase hex, so its output always parses
    /// back.
    /// </summary>
    internal static string FormatColor(System.Windows.Media.Color c)
        => $"#{c.R:X2}{c.G:X2}{c.B:X2}";

    /// <summary>
    /// Nulling the strings makes ResolveMinimapTimerColors fall back to the side defaults.
    /// </summary>
    internal static void ApplyMinimapTimerColorDefaults(Settings s)
    {
        s.MinimapTimerColorsBySide = false;
        s.InhibTimerColorOrder = s.InhibTimerColorChaos = null;
        s.NexusTurretTimerColorOrder = s.NexusTurretTimerColorChaos = null;
    }

    /// <summary>
    /// Sets explicit values rather than null, so the inhibitor scales stop following
    /// MinimapTimerScale after this call.
    /// </summary>
    internal static void ApplyMinimapTimerScaleDefaults(Settings s)
    {
        s.InhibTimerScaleOrder = s.InhibTimerScaleChaos = MinimapTimerStyle.ScaleDefault;
        s.NexusTurretTimerScaleOrder = s.NexusTurretTimerScaleChaos = MinimapTimerStyle.ScaleDefault;
    }

    /// <summary>
    /// Points rejected by StructurePositions.Valide are skipped. The inner dictionary is created
    /// only when a valid point arrives, so a batch with no valid point adds no key. Existing names
    /// are overwritten and others kept. The score is rounded to two decimals, so 0.8765 becomes
    /// 0.88, and a non-finite score is stored as null. The date keeps only yyyy-MM-dd. Returns true
    /// if any point was written, even an identical one.
    /// </summary>
    internal static bool MergeStructurePositions(Settings target, string key,
        IReadOnlyDictionary<string, (double X, double Y, double Score)> measured, DateTime when)
    {
        string measuredAt = when.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        bool changed = false;
        foreach (var (name, (x, y, score)) in measured)
        {
            if (!StructurePositions.Valide(x, y))
                continue;
            if (!target.MinimapStructurePositions.TryGetValue(key, out var points))
                target.MinimapStructurePositions[key] = points = [];
            double? roundedScore = double.IsFinite(score) ? Math.Round(score, 2) : null;
            points[name] = new StoredStructurePoint { X = x, Y = y, MeasuredAt = measuredAt, Score = roundedScore };
            changed = true;
        }
        return changed;
    }

    /// <summary>
    /// Only the spell panel position for this resolution is moved into the backups; other
    /// resolutions keep theirs. If no position exists for the key, an earlier backup stays as it
    /// was, so a second reset does not erase it.
    /// </summary>
    internal static void ApplyLayoutDefaults(Settings target, string resolutionKey)
    {
        var defaults = new Settings();
        target.TrackerLeft = defaults.TrackerLeft;
        target.TrackerTop = defaults.TrackerTop;
        target.EnemyTrackerOrientation = defaults.EnemyTrackerOrientation;
        target.TodoPanelLeft = defaults.TodoPanelLeft;
        target.TodoPanelTop = defaults.TodoPanelTop;
        target.StatsPanelLeft = defaults.StatsPanelLeft;
        target.StatsPanelTop = defaults.StatsPanelTop;
        target.ComebackPanelLeft = defaults.ComebackPanelLeft;
        target.ComebackPanelTop = defaults.ComebackPanelTop;
        target.PathListPanelLeft = defaults.PathListPanelLeft;
        target.PathListPanelTop = defaults.PathListPanelTop;
        target.PathListPanelMoved = defaults.PathListPanelMoved;
        target.ItemBuildPanelLeft = defaults.ItemBuildPanelLeft;
        target.ItemBuildPanelTop = defaults.ItemBuildPanelTop;
        target.PathMinimapPanelLeft = defaults.PathMinimapPanelLeft;
        target.PathMinimapPanelTop = defaults.PathMinimapPanelTop;
        if (target.SpellPanelPositions.Remove(resolutionKey, out var removed))
            target.SpellPanelResetBackups[resolutionKey] = removed;
    }

    /// <summary>
    /// Overwrites any position set since the reset and removes the backup, so a second call returns
    /// null.
    /// </summary>
    internal static SpellPanelPosition? RestoreSpellPanelBackup(Settings target, string resolutionKey)
    {
        if (!target.SpellPanelResetBackups.Remove(resolutionKey, out var backup))
            return null;
        target.SpellPanelPositions[resolutionKey] = backup;
        return backup;
    }
}

/// <summary>
/// The same instance moves between SpellPanelPositions and SpellPanelResetBackups on reset and
/// restore; it is not copied.
/// </summary>
public class SpellPanelPosition
{
    public double Left { get; set; }
    public double Top { get; set; }
}

public class RunePageRewriteTarget
{
    public long PageId { get; set; }
    public string PageName { get; set; } = "";
    public string ChosenAt { get; set; } = "";
}

/// <summary>
/// Stored per resolution key in MinimapCalibrations and removed by ApplyMinimapPurge when the plan
/// says Purge, or by RemoveMinimapCalibration.
/// </summary>
public class MinimapCalibration
{
    public double Side { get; set; }
    public double Left { get; set; }
    public double Top { get; set; }
    public double MinimapScale { get; set; }
    public double InitialSide { get; set; }
    public string Status { get; set; } = "";
    public string MeasuredAt { get; set; } = "";
    public string Source { get; set; } = "";
}

/// <summary>
/// String properties start as empty strings, not null.
/// </summary>
public class LiveParticipant
{
    public int TeamId { get; set; }
    public int ChampionId { get; set; }
    public bool Bot { get; set; }
    public string Puuid { get; set; } = string.Empty;
    public string RiotId { get; set; } = string.Empty;
}

/// <summary>
/// RetryAfterS and ResetsInS are nullable, so null tells an absent value apart from zero;
/// Participants starts as an empty list.
/// </summary>
public class LiveLookupResult
{
    public LiveLookupOutcome Outcome { get; set; }
    public long GameId { get; set; }
    public int? RetryAfterS { get; set; }
    public int? ResetsInS { get; set; }
    public int HttpStatus { get; set; }
    public List<LiveParticipant> Participants { get; set; } = [];
    public string RequestedPuuid { get; set; } = string.Empty;
}
