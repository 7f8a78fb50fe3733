using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

public partial class OverlayConfigTab : UserControl
{
    private bool _loading = true;

    // Small explanatory note shown under a remote-controlled row (see SetRemoteHint).
    private readonly Dictionary<CheckBox, TextBlock> _remoteHints = new();

    public OverlayConfigTab()
    {
        InitializeComponent();

        OverlayConfigService.Load();
        TodoService.Load();
        LoadConfig();
        _loading = false;

        // The To Do item availability changes when tasks are added/removed — refresh on tab show.
        IsVisibleChanged += (_, e) => { if ((bool)e.NewValue) UpdateTodoCheckboxState(); };
        FeatureFlagService.FlagsChanged += OnFlagsChanged;
        OverlayConfigService.ConfigChanged += OnConfigChanged;
        StatsConfigService.ConfigChanged += OnStatsConfigChanged;
        OverlaySessionService.OverlayOpenChanged += OnOverlayOpenChanged;
        UpdateRestoreHiddenBlocksState();

        _ = ShowSpellDataFreshnessAsync();
    }

    // These buttons act on the running overlay, so they need it open.
    private void OnOverlayOpenChanged()
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(UpdateRestoreHiddenBlocksState);
            return;
        }

        UpdateRestoreHiddenBlocksState();
    }

    private void UpdateRestoreHiddenBlocksState()
    {
        RestoreHiddenBlocksButton.IsEnabled = OverlaySessionService.OverlayOpen;
        // Adjusting the timer placement reads the overlay's on-map reticle, so it needs the overlay too.
        AdjustMinimapTimersButton.IsEnabled = OverlaySessionService.OverlayOpen;
    }

    // Opens the on-map reticle for moving the timer placement.
    private void AdjustMinimapTimers_Click(object sender, RoutedEventArgs e)
        => OverlaySessionService.RequestAdjustMinimapTimers();

    // Asks the open overlay to show the blocks that were hidden.
    private void RestoreHiddenBlocks_Click(object sender, RoutedEventArgs e)
        => OverlaySessionService.RequestRestoreHiddenBlocks();

    // Drops this monitor's calibration and asks the overlay to read the minimap again — for players
    // who changed a setting the change detector doesn't watch.
    private void RecalibrateMinimap_Click(object sender, RoutedEventArgs e)
    {
        var t = I18n.Loc.I.T;
        // Remote-disabled — say why instead of looking like nothing happened.
        if (!FeatureFlagService.IsEnabled("minimap_detection_enabled"))
        {
            MessageBox.Show(t.Overlay.Config.RemotelyDisabledHint, t.Overlay.Config.RecalibrateMinimap,
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        if (MessageBox.Show(t.Overlay.Config.RecalibrateMinimapConfirm, t.Common.ConfirmTitle,
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        var key = MinimapGeometryService.CurrentCalibrationKey(
            SystemParameters.PrimaryScreenWidth,
            SystemParameters.PrimaryScreenHeight,
            out var gameConfig);
        if (key != null)
        {
            SettingsService.RemoveMinimapCalibration(key);
            // An adjusted placement was measured against the minimap drawn with that calibration — remove it with the one it belongs to.
            SettingsService.RemoveMinimapLayerOffset(key);
            SettingsService.RemoveMinimapStructurePositions(key);
        }
        else if (SettingsService.RemoveUnreadableConfigCalibrations() == 0)
        {
            MessageBox.Show(
                gameConfig.Path == null
                    ? t.Overlay.Config.RecalibrateMinimapNoGameConfig
                    : string.Format(t.Overlay.Config.RecalibrateMinimapGameConfigUnreadable, gameConfig.Path),
                t.Overlay.Config.RecalibrateMinimap, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        OverlaySessionService.RequestRecalibrateMinimap();
        MessageBox.Show(t.Overlay.Config.RecalibrateMinimapDone, t.Overlay.Config.RecalibrateMinimap,
            MessageBoxButton.OK, MessageBoxImage.Information);
    }

    // Re-sync the checkboxes when the config changes elsewhere (e.g. from the overlay). May fire on
    // another thread, so guard like the other handlers.
    private void OnConfigChanged()
    {
        if (Dispatcher.CheckAccess()) RefreshCheckboxesFromConfig();
        else Dispatcher.Invoke(RefreshCheckboxesFromConfig);
    }

    private void OnFlagsChanged() => Dispatcher.Invoke(() =>
    {
        UpdateTodoCheckboxState();
        UpdateObjectiveModeState();
        ApplyRemoteFlagState();
    });

    private async System.Threading.Tasks.Task ShowSpellDataFreshnessAsync()
    {
        var status = await ChampionDataService.GetStatusAsync();
        var isDev = AppConfig.IsDeveloperInstall;
        var message = ChampionDataService.DescribeStatus(status, isDev);
        SpellDataFreshness.Text = message;
        SpellDataFreshness.Visibility = message.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        SpellDataFreshness.Foreground = new System.Windows.Media.SolidColorBrush(status.State switch
        {
            ChampionDataFreshness.UpToDate => System.Windows.Media.Color.FromRgb(0x5D, 0xCA, 0xA5),
            ChampionDataFreshness.Stale when isDev => System.Windows.Media.Color.FromRgb(0xEF, 0x9F, 0x27),
            _ => System.Windows.Media.Color.FromRgb(0x77, 0x77, 0x77),
        });
    }

    private void LoadConfig()
    {
        SpellDataFreshness.Text = I18n.Loc.I.T.Overlay.Config.Freshness.Checking;
        RefreshCheckboxesFromConfig();
    }

    /// <summary>Reflect OverlayConfigService.Config in the toggles WITHOUT re-firing Save —
    /// used when the value changes out from under us.</summary>
    private void RefreshCheckboxesFromConfig()
    {
        var wasLoading = _loading;
        _loading = true;

        var c = OverlayConfigService.Config;
        ShowBaronTimer.IsChecked = c.ShowBaronTimer;
        ShowHeraldTimer.IsChecked = c.ShowHeraldTimer;
        ShowVoidgrubTimer.IsChecked = c.ShowVoidgrubTimer;
        ShowDrakeTimer.IsChecked = c.ShowDrakeTimer;
        ShowDrakeScore.IsChecked = c.ShowDrakeScore;
        ShowObjectiveTimers.IsChecked = c.ShowObjectiveTimers;
        ModeTimeline.IsChecked = c.UseTimelineView;
        ModeClassicTimers.IsChecked = !c.UseTimelineView;
        ShowBaronBuff.IsChecked = c.ShowBaronBuff;
        ShowElderBuff.IsChecked = c.ShowElderBuff;
        ShowEnemyTracker.IsChecked = c.ShowEnemyTracker;
        ShowGoldDiff.IsChecked = c.ShowGoldDiff;
        ShowStatsPanel.IsChecked = c.ShowStatsPanel;
        RefreshStatsCheckboxes();
        ShowSpellDamage.IsChecked = c.ShowSpellDamage;
        ShowPathMinimap.IsChecked = c.ShowPathMinimap;
        ShowPathList.IsChecked = c.ShowPathList;
        ShowItemBuild.IsChecked = c.ShowItemBuild;
        ShowInhibTimers.IsChecked = c.ShowInhibTimers;
        ShowNexusTurretTimers.IsChecked = c.ShowNexusTurretTimers;

        ShowComebackPanel.IsChecked = c.ShowComebackPanel;

        // Scoreboard-mask settings (not overlay widgets, but the same propose-the-current-value shape).
        HideOnScoreboardShop.IsChecked = SettingsService.HideOverlayOnScoreboardShop;
        ShopToggleKeyCombo.ItemsSource = ShopKeyChoices;
        ShopToggleKeyCombo.SelectedItem = SettingsService.ShopToggleKey;
        GoldDetailKeyCombo.ItemsSource = GoldKeyChoices;
        GoldDetailKeyCombo.SelectedItem = SettingsService.GoldDiffDetailKey;

        RefreshMinimapTimerStyle();

        SpellDamageScaleCombo.ItemsSource = SpellDamageLayout.ScaleChoices
            .Select(c => new ComboBoxItem { Content = FormatScale(c), Tag = c }).ToList();
        SpellDamageScaleCombo.SelectedIndex = Array.IndexOf(
            SpellDamageLayout.ScaleChoices, NearestScaleChoice(SettingsService.SpellDamageScale, SpellDamageLayout.ScaleChoices));

        UpdateTodoCheckboxState();
        UpdateObjectiveModeState();
        ApplyRemoteFlagState();

        _loading = wasLoading;
    }

    /// <summary>Grey out the switches turned off remotely — the remote value always wins.</summary>
    private void ApplyRemoteFlagState()
    {
        var overlayAllowed = FeatureFlagService.IsEnabled("overlay_enabled");
        foreach (var name in OverlayFlagKeys.Properties)
        {
            if (FindName(name) is not CheckBox box) continue;
            var key = OverlayFlagKeys.For(name);
            var allowed = FeatureFlagService.IsEnabled(key);
            // A feature withheld until a launch flag is turned on (see FeatureFlagService.IsLaunchFlag)
            // is left out of Settings altogether until then — it is still greyed when remotely off.
            box.Visibility = !allowed && FeatureFlagService.IsLaunchFlag(key)
                ? Visibility.Collapsed : Visibility.Visible;

            var effective = overlayAllowed && allowed;
            box.IsEnabled = effective && (box != ShowTodoPanel || TodoService.ActiveList != null);
            SetRemoteHint(box, effective || box.Visibility != Visibility.Visible);
        }

        NexusTurretTimerStyleRow.Visibility = ShowNexusTurretTimers.Visibility;

        UpdateStatsOptionsState();
    }

    // The per-option toggles mean nothing while the panel itself is off (or remote-disabled), so they
    // grey out with it rather than sitting enabled over a feature that isn't there.
    private void UpdateStatsOptionsState()
        => StatsOptionsPanel.IsEnabled = ShowStatsPanel.IsEnabled && ShowStatsPanel.IsChecked == true;

    // A stats option checkbox maps to the StatsConfig key of the same name, minus the "Stat" prefix.
    private void OnStatsChanged(object sender, RoutedEventArgs e)
    {
        if (_loading || sender is not CheckBox box) return;
        var key = StatsOptionOf(box.Name);
        if (key is null) return;
        StatsConfigService.SetOption(key, box.IsChecked == true);
    }

    internal static string? StatsOptionOf(string checkBoxName) => checkBoxName switch
    {
        nameof(StatShowCS) => nameof(StatsConfig.ShowCS),
        nameof(StatShowCSPerMin) => nameof(StatsConfig.ShowCSPerMin),
        nameof(StatShowGoldPerMin) => nameof(StatsConfig.ShowGoldPerMin),
        nameof(StatShowKDA) => nameof(StatsConfig.ShowKDA),
        nameof(StatShowLevel) => nameof(StatsConfig.ShowLevel),
        nameof(StatShowVisionScore) => nameof(StatsConfig.ShowVisionScore),
        nameof(StatCompareWithEnemy) => nameof(StatsConfig.CompareWithEnemy),
        _ => null,
    };

    void OnStatsConfigChanged()
    {
        void Refresh()
        {
            var saved = _loading;
            _loading = true;
            RefreshStatsCheckboxes();
            _loading = saved;
        }

        if (!Dispatcher.CheckAccess()) Dispatcher.Invoke(Refresh);
        else Refresh();
    }

    private void RefreshStatsCheckboxes()
    {
        var c = StatsConfigService.Config;
        StatShowCS.IsChecked = c.ShowCS;
        StatShowCSPerMin.IsChecked = c.ShowCSPerMin;
        StatShowGoldPerMin.IsChecked = c.ShowGoldPerMin;
        StatShowKDA.IsChecked = c.ShowKDA;
        StatShowLevel.IsChecked = c.ShowLevel;
        StatShowVisionScore.IsChecked = c.ShowVisionScore;
        StatCompareWithEnemy.IsChecked = c.CompareWithEnemy;
    }

    private void SetRemoteHint(CheckBox box, bool allowed)
    {
        if (allowed)
        {
            if (_remoteHints.TryGetValue(box, out var shown)) shown.Visibility = Visibility.Collapsed;
            return;
        }

        if (!_remoteHints.TryGetValue(box, out var hint))
        {
            hint = new TextBlock
            {
                Text = I18n.Loc.I.T.Overlay.Config.RemotelyDisabledHint,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x77, 0x77, 0x77)),
                FontSize = 10,
                FontStyle = FontStyles.Italic,
                Margin = new Thickness(22, 2, 0, 0),
            };
            // The boxes live in differently-styled rows, so the note is appended inside the row's own
            // panel rather than into a fixed wrapper.
            if (box.Parent is not Panel panel) return;
            panel.Children.Insert(panel.Children.IndexOf(box) + 1, hint);
            _remoteHints[box] = hint;
        }
        hint.Visibility = Visibility.Visible;
    }

    /// <summary>Classic/Timeline switch and per-type checkboxes: the per-type checkboxes only apply
    /// to Classic, so they grey out in Timeline mode.
    /// Model state only — doesn't touch _loading.</summary>
    private void UpdateObjectiveModeState()
    {
        var enabled = ShowObjectiveTimers.IsChecked == true;
        ObjectiveModeGroup.IsEnabled = enabled;
        SharedObjectiveOptions.IsEnabled = enabled;
        ClassicTimerOptions.IsEnabled = enabled && ModeClassicTimers.IsChecked == true;
    }

    // Inside the RefreshCheckboxesFromConfig guard (_loading == true) these checked events do nothing;
    // outside it (real user click) we persist and re-sync the dependent UI.
    private void OnObjectiveModeChanged(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        OnChanged(sender, e);
    }

    // The To Do item requires an active list.
    private void UpdateTodoCheckboxState()
    {
        var available = TodoService.ActiveList != null;
        NoActiveTodoHint.Visibility = available ? Visibility.Collapsed : Visibility.Visible;

        _loading = true;
        // The preference is preserved even with no active list, but the checkbox never shows it as
        // checked while the widget has nothing to show.
        ShowTodoPanel.IsChecked = available && OverlayConfigService.Config.ShowTodoPanel;
        _loading = false;

        // The remote switch (and the killswitch) override the player's choice and availability.
        ApplyRemoteFlagState();
    }

    private void OnChanged(object sender, RoutedEventArgs e)
    {
        if (_loading) return;

        // Timeline and classic views are mutually exclusive.
        if (sender == ModeTimeline || sender == ModeClassicTimers)
        {
            OverlayConfigService.Config.UseTimelineView = ModeTimeline.IsChecked == true;
            OverlayConfigService.Save();
        }
        else if (sender is CheckBox box)
        {
            OverlayConfigService.SetPreference(box.Name, box.IsChecked == true);
        }

        UpdateObjectiveModeState();
        UpdateStatsOptionsState();
    }

    // Moves every widget back to its default layout.
    private void ResetBlocks_Click(object sender, RoutedEventArgs e)
    {
        var t = I18n.Loc.I.T;
        if (MessageBox.Show(t.Overlay.Config.ResetBlocksConfirm, t.Common.ConfirmTitle,
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            return;

        SettingsService.ResetOverlayLayout();
    }

    // --- Scoreboard mask / In-game shop ---

    private static readonly System.Windows.Input.Key[] ShopKeyChoices =
        [.. Services.ShopHotkey.Choices];

    private static readonly System.Windows.Input.Key[] GoldKeyChoices =
        [.. Services.GoldDiffHotkey.Choices];

    // Narrow handler, not part of RefreshCheckboxesFromConfig's propose/save pattern.
    private void OnMaskSettingChanged(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        SettingsService.HideOverlayOnScoreboardShop = HideOnScoreboardShop.IsChecked == true;
    }

    // Separate from RefreshCheckboxesFromConfig's propose/save pattern, matching the scoreboard
    // mask settings; ignores anything that isn't a Key.
    private void OnShopToggleKeyChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        if (ShopToggleKeyCombo.SelectedItem is System.Windows.Input.Key key)
            SettingsService.ShopToggleKey = key;
    }

    // The four timer cells: scale combo, color swatch, timer kind and side.
    private IEnumerable<(ComboBox Combo, Border Swatch, MinimapTimerKind Kind, string Side)> MinimapTimerCells()
    {
        yield return (InhibOrderScaleCombo, InhibOrderColorSwatch, MinimapTimerKind.Inhibitor, "ORDER");
        yield return (InhibChaosScaleCombo, InhibChaosColorSwatch, MinimapTimerKind.Inhibitor, "CHAOS");
        yield return (NexusTurretOrderScaleCombo, NexusTurretOrderColorSwatch, MinimapTimerKind.NexusTurret, "ORDER");
        yield return (NexusTurretChaosScaleCombo, NexusTurretChaosColorSwatch, MinimapTimerKind.NexusTurret, "CHAOS");
    }

    private void RefreshMinimapTimerStyle()
    {
        var scales = SettingsService.MinimapTimerScales;
        var colors = SettingsService.MinimapTimerColors;
        MinimapTimerColorsAuto.IsChecked = !colors.BySide;
        MinimapTimerColorsBySide.IsChecked = colors.BySide;

        foreach (var cell in MinimapTimerCells())
        {
            var choices = ScaleChoicesFor(cell.Kind);
            cell.Combo.ItemsSource = choices.Select(c => new ComboBoxItem { Content = FormatScale(c), Tag = c }).ToList();
            var scale = cell.Kind == MinimapTimerKind.Inhibitor ? scales.Inhib(cell.Side) : scales.NexusTurret(cell.Side);
            cell.Combo.SelectedIndex = Array.IndexOf(choices, NearestScaleChoice(scale, choices));

            // The swatch always shows the side's own color, also while automatic colors are in use.
            var color = new MinimapTimerColors(true, colors.InhibOrder, colors.InhibChaos, colors.NexusTurretOrder, colors.NexusTurretChaos)
                .SideColor(cell.Kind, cell.Side);
            cell.Swatch.Background = new System.Windows.Media.SolidColorBrush(color.Value);
            cell.Swatch.IsEnabled = colors.BySide;
        }
    }

    internal static double[] ScaleChoicesFor(MinimapTimerKind kind)
        => kind == MinimapTimerKind.Inhibitor ? MinimapTimerStyle.ScaleChoices : MinimapTimerStyle.NexusTurretScaleChoices;

    // The Tag is "Kind:ORDER" / "Kind:CHAOS", not an index — reordering the items would otherwise
    // silently point an index at the wrong timer.
    internal static (MinimapTimerKind Kind, string Side)? ParseTimerTag(object? tag)
    {
        if (tag is not string s) return null;
        var parts = s.Split(':');
        return parts.Length == 2 && Enum.TryParse(parts[0], out MinimapTimerKind kind) && (parts[1] == "ORDER" || parts[1] == "CHAOS")
            ? (kind, parts[1])
            : null;
    }

    private void OnMinimapTimerScaleChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        if (sender is not ComboBox combo) return;
        if ((combo.SelectedItem as ComboBoxItem)?.Tag is not double scale) return;
        if (ParseTimerTag(combo.Tag) is not var (kind, side)) return;
        SettingsService.SetMinimapTimerScale(kind, side, scale);
    }

    private void OnMinimapTimerColorModeChanged(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        SettingsService.MinimapTimerColorsBySide = MinimapTimerColorsBySide.IsChecked == true;
        foreach (var cell in MinimapTimerCells()) cell.Swatch.IsEnabled = SettingsService.MinimapTimerColorsBySide;
    }

    private void OnMinimapTimerColorClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        e.Handled = true;
        if (sender is not Border swatch || !swatch.IsEnabled) return;
        if (ParseTimerTag(swatch.Tag) is not var (kind, side)) return;

        var current = (swatch.Background as System.Windows.Media.SolidColorBrush)?.Color ?? System.Windows.Media.Colors.White;
        using var dialog = new System.Windows.Forms.ColorDialog
        {
            Color = System.Drawing.Color.FromArgb(current.R, current.G, current.B),
            FullOpen = true,
        };
        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

        var color = System.Windows.Media.Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B);
        SettingsService.SetMinimapTimerColor(kind, side, color);
        swatch.Background = new System.Windows.Media.SolidColorBrush(color);
    }

    private void OnMinimapTimerColorsReset(object sender, RoutedEventArgs e)
    {
        SettingsService.ResetMinimapTimerColors();
        ReloadMinimapTimerStyle();
    }

    private void OnMinimapTimerSizesReset(object sender, RoutedEventArgs e)
    {
        SettingsService.ResetMinimapTimerScales();
        ReloadMinimapTimerStyle();
    }

    private void ReloadMinimapTimerStyle()
    {
        var saved = _loading;
        _loading = true;
        RefreshMinimapTimerStyle();
        _loading = saved;
    }

    private void OnSpellDamageScaleChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        if ((SpellDamageScaleCombo.SelectedItem as ComboBoxItem)?.Tag is double scale)
            SettingsService.SpellDamageScale = scale;
    }

    internal static string FormatScale(double scale, System.Globalization.CultureInfo? culture = null)
        => "×" + scale.ToString("0.###", culture ?? I18n.Loc.I.Culture);

    // The stored value proposed back into the combo: the closest of the offered choices.
    internal static double NearestScaleChoice(double scale)
        => NearestScaleChoice(scale, MinimapTimerStyle.ScaleChoices);

    internal static double NearestScaleChoice(double scale, double[] choices)
        => choices.OrderBy(c => Math.Abs(c - scale)).First();

    private void OnGoldDetailKeyChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        if (GoldDetailKeyCombo.SelectedItem is System.Windows.Input.Key key)
            SettingsService.GoldDiffDetailKey = key;
    }
}
