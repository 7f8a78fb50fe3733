/*
 * Holds one in-memory Settings object and exposes its values as static properties and methods.
 * Most setters write the whole object back to a JSON file in the user's application-data folder
 * right after the change. Load must run first; until then the getters return the defaults of a new
 * Settings. Read and write failures are swallowed, so a missing or broken file silently leaves
 * defaults in place. Spell-panel positions and their reset backups are keyed by the primary
 * screen's resolution. Minimap calibrations, layer offsets and structure positions use keys
 * supplied by the caller.
 */
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Logiciel_Assistant_LOL.Services;

public static class SettingsService
{
    /// <summary>
    /// The path is computed once, when the type is initialized.
    /// </summary>
    private static readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Logiciel-Assistant-LOL",
        "settings.json");

    /// <summary>
    /// Load replaces this object wholesale, and every property reads through it.
    /// </summary>
    private static Settings _settings = new();

    public static void Load()
    {
        try
        {
            if (File.Exists(_path))
            {
                // A file holding JSON null yields a fresh Settings. When
                // NormalizeMinimapTimerScale returns true, the file is rewritten at once so the
                // normalized value is persisted.
                _settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(_path)) ?? new();
                if (Settings.NormalizeMinimapTimerScale(_settings))
                    Save();
            }
        }
        catch { }
    }

    public static void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            // Each call serializes the entire object without indentation and overwrites the file.
            File.WriteAllText(_path, JsonSerializer.Serialize(_settings));
        }
        catch { }
    }

    public static string Language
    {
        get => _settings.Language;
        set { _settings.Language = value; Save(); }
    }

    public static double TrackerLeft
    {
        get => _settings.TrackerLeft;
        set { _settings.TrackerLeft = value; Save(); }
    }

    public static double TrackerTop
    {
        get => _settings.TrackerTop;
        set { _settings.TrackerTop = value; Save(); }
    }

    // Position du panneau sorts (drag), par résolution.
    public static double SpellPanelLeft
    {
        get
        {
            var key = GetResolutionKey();
            // -1 means no position is stored for the current resolution.
            return _settings.SpellPanelPositions.TryGetValue(key, out var pos) ? pos.Left : -1;
        }
        set
        {
            if (!double.IsFinite(value)) return; // panneau pas encore placé : un NaN bloquerait l'écriture des réglages
            var key = GetResolutionKey();
            // The new record pairs the new Left with the current Top. Top reads back as -1 when
            // nothing was stored yet for this resolution.
            _settings.SpellPanelPositions[key] = new SpellPanelPosition { Left = value, Top = SpellPanelTop };
            Save();
        }
    }

    public static double SpellPanelTop
    {
        get
        {
            var key = GetResolutionKey();
            return _settings.SpellPanelPositions.TryGetValue(key, out var pos) ? pos.Top : -1;
        }
        set
        {
            if (!double.IsFinite(value)) return;
            var key = GetResolutionKey();
            // Mirror of the Left setter: the current Left, possibly -1, is kept beside the new
            // Top.
            _settings.SpellPanelPositions[key] = new SpellPanelPosition { Left = SpellPanelLeft, Top = value };
            Save();
        }
    }

    /// <summary>Levé après la remise à l'état par défaut de la disposition des overlays.</summary>
    public static event Action? OverlayLayoutReset;

    public static void ResetOverlayLayout()
    {
        // Defaults are applied for the current resolution key. Subscribers are notified only after
        // the file has been saved.
        Settings.ApplyLayoutDefaults(_settings, GetResolutionKey());
        Save();
        OverlayLayoutReset?.Invoke();
    }

    /// <summary>Restaure la sauvegarde du panneau sorts pour cette résolution ; null s'il n'y a
    /// pas de sauvegarde.</summary>
    public static SpellPanelPosition? RestoreSpellPanelResetBackup()
    {
        var backup = Settings.RestoreSpellPanelBackup(_settings, GetResolutionKey());
        // The file is written only when a backup existed and was restored.
        if (backup != null)
            Save();
        return backup;
    }

    /// <summary>Abandonne la sauvegarde du panneau sorts de cette résolution.</summary>
    public static void DiscardSpellPanelResetBackup()
    {
        // Remove returns false when this resolution has no backup, and then nothing is written.
        if (_settings.SpellPanelResetBackups.Remove(GetResolutionKey()))
            Save();
    }

    /// <summary>Clé des positions de panneau sorts : résolution de l'écran principal.</summary>
    private static string GetResolutionKey()
    {
        // For example, a 1920 by 1080 primary screen gives "1920x1080", so positions saved at one
        // resolution are not reused at another.
        var bounds = System.Windows.Forms.Screen.PrimaryScreen!.Bounds;
        return $"{bounds.Width}x{bounds.Height}";
    }

    public static string EnemyTrackerOrientation
    {
        get => _settings.EnemyTrackerOrientation;
        set { _settings.EnemyTrackerOrientation = value; Save(); }
    }

    /// <summary>Touche maintenue qui affiche le détail par adversaire dans la Gold diff.</summary>
    public static Key GoldDiffDetailKey
    {
        get => _settings.GoldDiffDetailKey;
        set { _settings.GoldDiffDetailKey = value; Save(); }
    }

    /// <summary>Taille partagée des timers du minimap en-jeu.</summary>
    public static double MinimapTimerScale
    {
        // The value is clamped on read as well as on write, so a value edited by hand in the file
        // still comes back in range.
        get => MinimapTimerStyle.ClampScale(_settings.MinimapTimerScale);
        set { _settings.MinimapTimerScale = MinimapTimerStyle.ClampScale(value); Save(); }
    }

    /// <summary>Tailles en vigueur par camp.</summary>
    public static MinimapTimerScales MinimapTimerScales => Settings.ResolveMinimapTimerScales(_settings);

    /// <summary>Couleurs en vigueur par camp.</summary>
    public static MinimapTimerColors MinimapTimerColors => Settings.ResolveMinimapTimerColors(_settings);

    /// <summary>
    /// Taille du timer d'un objectif pour un camp donné.
    /// </summary>
    public static void SetMinimapTimerScale(MinimapTimerKind kind, string side, double scale)
    {
        // Only the exact string "CHAOS" selects the chaos side. Any other value, including null or
        // lowercase, writes the order side.
        var chaos = side == "CHAOS";
        // Every kind other than Inhibitor is treated as the nexus turret, which uses its own
        // clamp.
        if (kind == MinimapTimerKind.Inhibitor)
        {
            var value = MinimapTimerStyle.ClampScale(scale);
            if (chaos) _settings.InhibTimerScaleChaos = value;
            else _settings.InhibTimerScaleOrder = value;
        }
        else
        {
            var value = MinimapTimerStyle.ClampNexusTurretScale(scale);
            if (chaos) _settings.NexusTurretTimerScaleChaos = value;
            else _settings.NexusTurretTimerScaleOrder = value;
        }
        Save();
    }

    public static void SetMinimapTimerColor(MinimapTimerKind kind, string side, Color color)
    {
        // The colour is stored as the string produced by Settings.FormatColor.
        var value = Settings.FormatColor(color);
        var chaos = side == "CHAOS";
        // For each kind, the guarded case catches the order side first and the unguarded case
        // after it catches chaos. Any other kind changes nothing but still saves.
        switch (kind)
        {
            case MinimapTimerKind.Inhibitor when !chaos:
                _settings.InhibTimerColorOrder = value;
                break;
            case MinimapTimerKind.Inhibitor:
                _settings.InhibTimerColorChaos = value;
                break;
            case MinimapTimerKind.NexusTurret when !chaos:
                _settings.NexusTurretTimerColorOrder = value;
                break;
            case MinimapTimerKind.NexusTurret:
                _settings.NexusTurretTimerColorChaos = value;
                break;
            default:
                break;
        }
        Save();
    }

    /// <summary>Taille des pastilles de dégâts des sorts — défaut 1.</summary>
    public static double SpellDamageScale
    {
        // A null stored scale falls back to ScaleDefault before clamping.
        get => SpellDamageLayout.ClampScale(_settings.SpellDamageScale ?? SpellDamageLayout.ScaleDefault);
        set { _settings.SpellDamageScale = SpellDamageLayout.ClampScale(value); Save(); }
    }

    public static bool MinimapTimerColorsBySide
    {
        get => _settings.MinimapTimerColorsBySide;
        set { _settings.MinimapTimerColorsBySide = value; Save(); }
    }

    /// <summary>Rétablit les couleurs d'origine.</summary>
    public static void ResetMinimapTimerColors()
    {
        Settings.ApplyMinimapTimerColorDefaults(_settings);
        Save();
    }

    /// <summary>Rétablit les tailles d'origine.</summary>
    public static void ResetMinimapTimerScales()
    {
        Settings.ApplyMinimapTimerScaleDefaults(_settings);
        Save();
    }

    public static bool HideOverlayOnScoreboardShop
    {
        get => _settings.HideOverlayOnScoreboardShop;
        set { _settings.HideOverlayOnScoreboardShop = value; Save(); }
    }

    public static Key ShopToggleKey
    {
        get => _settings.ShopToggleKey;
        set { _settings.ShopToggleKey = value; Save(); }
    }

    public static double TodoPanelLeft
    {
        get => _settings.TodoPanelLeft;
        set { _settings.TodoPanelLeft = value; Save(); }
    }

    public static double TodoPanelTop
    {
        get => _settings.TodoPanelTop;
        set { _settings.TodoPanelTop = value; Save(); }
    }

    public static double StatsPanelLeft
    {
        get => _settings.StatsPanelLeft;
        set { _settings.StatsPanelLeft = value; Save(); }
    }

    public static double StatsPanelTop
    {
        get => _settings.StatsPanelTop;
        set { _settings.StatsPanelTop = value; Save(); }
    }

    public static double ComebackPanelLeft
    {
        get => _settings.ComebackPanelLeft;
        set { _settings.ComebackPanelLeft = value; Save(); }
    }

    public static double ComebackPanelTop
    {
        get => _settings.ComebackPanelTop;
        set { _settings.ComebackPanelTop = value; Save(); }
    }

    public static double ItemBuildPanelLeft
    {
        get => _settings.ItemBuildPanelLeft;
        set { _settings.ItemBuildPanelLeft = value; Save(); }
    }

    public static double ItemBuildPanelTop
    {
        get => _settings.ItemBuildPanelTop;
        set { _settings.ItemBuildPanelTop = value; Save(); }
    }

    public static double PathListPanelLeft
    {
        get => _settings.PathListPanelLeft;
        set { _settings.PathListPanelLeft = value; Save(); }
    }

    public static double PathListPanelTop
    {
        get => _settings.PathListPanelTop;
        set { _settings.PathListPanelTop = value; Save(); }
    }

    public static bool PathListPanelMoved
    {
        get => _settings.PathListPanelMoved;
        set { _settings.PathListPanelMoved = value; Save(); }
    }

    public static double PathMinimapPanelLeft
    {
        get => _settings.PathMinimapPanelLeft;
        set { _settings.PathMinimapPanelLeft = value; Save(); }
    }

    public static double PathMinimapPanelTop
    {
        get => _settings.PathMinimapPanelTop;
        set { _settings.PathMinimapPanelTop = value; Save(); }
    }

    /// <summary>
    /// Returns null when no calibration exists for the key.
    /// </summary>
    public static MinimapCalibration? GetMinimapCalibration(string key) =>
        _settings.MinimapCalibrations.TryGetValue(key, out var cal) ? cal : null;

    public static void SaveMinimapCalibration(string key, MinimapCalibration calibration)
    {
        _settings.MinimapCalibrations[key] = calibration;
        Save();
    }

    public static MinimapLayerOffset? GetMinimapLayerOffset(string key) =>
        _settings.MinimapLayerOffsets.TryGetValue(key, out var off) ? off : null;

    public static void SaveMinimapLayerOffset(string key, MinimapLayerOffset offset)
    {
        // An identity offset is removed instead of stored, so only offsets that actually shift
        // something are kept.
        if (offset.IsIdentity) _settings.MinimapLayerOffsets.Remove(key);
        else _settings.MinimapLayerOffsets[key] = offset;
        Save();
    }

    public static bool RemoveMinimapLayerOffset(string key)
    {
        // When the key was absent nothing is saved. The result tells whether anything was removed.
        if (!_settings.MinimapLayerOffsets.Remove(key)) return false;
        Save();
        return true;
    }

    public static IReadOnlyDictionary<string, StoredStructurePoint>? GetMinimapStructurePositions(string key) =>
        _settings.MinimapStructurePositions.TryGetValue(key, out var points) ? points : null;

    public static void MergeMinimapStructurePositions(string key,
        IReadOnlyDictionary<string, (double X, double Y, double Score)> measured, DateTime when)
    {
        // The file is saved only when the merge reports a change.
        if (Settings.MergeStructurePositions(_settings, key, measured, when))
            Save();
    }

    public static bool RemoveMinimapStructurePositions(string key)
    {
        if (!_settings.MinimapStructurePositions.Remove(key)) return false;
        Save();
        return true;
    }

    public static bool RemoveMinimapCalibration(string key)
    {
        // Settings decides what removing a calibration involves. This method saves only when that
        // reports a removal.
        if (!Settings.RemoveMinimapCalibration(_settings, key)) return false;
        Save();
        return true;
    }

    /// <summary>Supprime tous les calibrages dont la clé de configuration est illisible, avec
    /// leurs décalages et positions de structures ; renvoie leur nombre.</summary>
    public static int RemoveUnreadableConfigCalibrations()
    {
        // Keys are copied to a list first because the loop removes from this same dictionary.
        // Enumerating it directly while removing would throw.
        var unreadable = _settings.MinimapCalibrations.Keys.Where(MinimapGeometryService.IsUnreadableConfigKey).ToList();
        foreach (var k in unreadable)
        {
            // Each remove call saves on its own when it finds its key, so one key can cause up to
            // three file writes.
            RemoveMinimapCalibration(k);
            RemoveMinimapLayerOffset(k);
            RemoveMinimapStructurePositions(k);
        }
        // The count covers the unreadable calibration keys, whether or not offsets or structure
        // positions existed for them.
        return unreadable.Count;
    }

    /// <summary>
    /// The live dictionary is returned, not a copy, so later changes through this class show up to
    /// whoever holds it.
    /// </summary>
    public static IReadOnlyDictionary<string, MinimapCalibration> AllMinimapCalibrations() =>
        _settings.MinimapCalibrations;

    public static void MigrateMinimapCalibrations(double dpiScale)
    {
        try
        {
            // Nothing happens unless Settings.NeedsMinimapPurge asks for a purge.
            if (!Settings.NeedsMinimapPurge(_settings))
                return;

            // The invariant culture keeps a dot decimal in the DPI scale, for example 1.25,
            // whatever the user's locale.
            var log = new List<string>
            {
                $"==== Purge des calibrages minimap — {DateTime.Now:yyyy-MM-dd HH:mm:ss} — échelle DPI {dpiScale.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)} ===="
            };

            if (File.Exists(_path))
            {
                // The backup name carries a timestamp down to the second. With overwrite false, an
                // existing file of that name throws, and the catch logs it before any calibration
                // has been touched.
                var backup = Path.Combine(Path.GetDirectoryName(_path)!,
                    $"settings.backup-minimap-{DateTime.Now:yyyyMMdd-HHmmss}.json");
                File.Copy(_path, backup, overwrite: false);
                log.Add("Sauvegarde : " + backup);
            }
            else
            {
                log.Add("Aucun settings.json : rien à sauvegarder.");
            }

            // The plan is built from the current calibrations and DPI scale. ApplyMinimapPurge
            // then applies it and returns the log lines that describe the changes.
            var plan = MinimapCalibrationPurge.Plan(_settings.MinimapCalibrations, dpiScale);

            log.AddRange(Settings.ApplyMinimapPurge(_settings, plan));
            // The settings are saved before the log is written, so a failing log write is caught
            // only after the purge has already been persisted.
            Save();
            WritePurgeLog(log);
        }
        catch (Exception ex)
        {
            App.LogError("SettingsService.MigrateMinimapCalibrations", ex);
        }
    }

    private static void WritePurgeLog(IEnumerable<string> lignes)
    {
        // The purge log goes to a different application-data subfolder than settings.json.
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SyvaRex");
        Directory.CreateDirectory(dir);
        // Lines are appended, so successive purges accumulate, each run followed by an empty line.
        File.AppendAllLines(Path.Combine(dir, "minimap-purge.log"), lignes.Append(""));
    }

    public static RunePageRewriteTarget? GetRunePageRewriteTarget(string account) =>
        _settings.RunePageRewriteTargets.TryGetValue(account, out var target) ? target : null;

    public static void SetRunePageRewriteTarget(string account, RunePageRewriteTarget? target)
    {
        // Passing null clears the account's entry instead of storing a null target.
        if (target == null)
            _settings.RunePageRewriteTargets.Remove(account);
        else
            _settings.RunePageRewriteTargets[account] = target;
        Save();
    }

    /// <summary>
    /// Kept as a plain string and saved as given; no date format is checked here.
    /// </summary>
    public static string LastReminderDate
    {
        get => _settings.LastReminderDate;
        set { _settings.LastReminderDate = value; Save(); }
    }

    public static string LastReminderPhase
    {
        get => _settings.LastReminderPhase;
        set { _settings.LastReminderPhase = value; Save(); }
    }
}
