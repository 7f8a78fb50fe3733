/*
 * Runs a transparent full-screen overlay window over the game that refreshes from live game data
 * and shows panels on top of it. The constructor sizes the window to the primary screen and starts
 * two dispatcher timers: a 1 s tick that runs UpdateTimers, and a 33 ms tick that redraws the
 * timeline. It then loads the configuration services, subscribes to service and language events,
 * and installs a global keyboard hook. That hook gives one key a hold-to-show gold detail and
 * another key a press-to-toggle shop mode. The comeback panel stays hidden until 20 minutes of
 * game time. After that it is recomputed only when team objective counts change or when 60 s have
 * passed since the last computation. A tick error is written to DebugText with a timestamp and
 * cleared once its display duration has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using LogWatcherService = Logiciel_Assistant_LOL.Services.LogWatcherService;
using WinPoint = System.Windows.Point;
using WinRect = System.Windows.Rect;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class Overlay : Window, Logiciel_Assistant_LOL.I18n.ILocalizable
    {
        /// <summary>
        /// Ticks once per second on the UI dispatcher. The constructor sets its interval and starts
        /// it.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        private List<EnemyPlayer> _enemies = new List<EnemyPlayer>();
        private readonly EnemyTrackerGate _trackerGate = new EnemyTrackerGate();
        private bool _voidgrubsDisappeared = false;
        private bool _heraldDisappeared = false;
        private string? _lastTrackerErrorLogged;
        private bool _elderChampionsBuilt = false;
        private ElderBuffState _baronState;
        private HashSet<string> _baronLostBuff = new HashSet<string>();
        private bool _baronChampionsBuilt = false;
        private ElderBuffState _elderState;
        private HashSet<string> _elderLostBuff = new HashSet<string>();
        private string _lastResolution = "";
        private bool _isDragging = false;
        private WinPoint _dragStartPoint;
        private double _dragStartLeft;
        private double _dragStartTop;

        // Sorts du joueur
        private SpellData[]? _playerSpells;
        private bool _spellsLoaded = false;

        // --- GESTION CLAVIER GLOBAL ---
        private GlobalKeyboardHook _keyboardHook;
        private bool _lastTabState = false;
        private bool _shopToggleActive = false;
        private bool _shopKeyDown = false;
        /// <summary>
        /// Keyed by element, so each element holds at most one saved visibility however many times
        /// it is stored.
        /// </summary>
        private readonly Dictionary<UIElement, Visibility> _maskSaved = new Dictionary<UIElement, Visibility>();
        private bool _maskApplied = false;

        // --- TO DO LIST ---
        private bool _todoMinimized = false;
        private bool _todoDragging = false;
        private WinPoint _todoDragStart;
        private double _todoDragLeft, _todoDragTop;

        // --- STATS ---
        private bool _statsMinimized = false;
        private bool _statsEditing = false;
        private bool _statsDragging = false;
        private WinPoint _statsDragStart;
        private double _statsDragLeft, _statsDragTop;
        private bool _pathListMinimized = false;
        private bool _pathListDragging = false;
        private WinPoint _pathListDragStart;
        private double _pathListDragLeft, _pathListDragTop;

        // --- PANNEAU BUILD D'ITEMS ---
        private Guid? _itemBuildSelectedId = null;
        private string _itemBuildChampionKey = "";
        private bool _itemBuildSelectorOpen = false;
        private bool _itemBuildDragging = false;
        private string _itemBuildRenderKey = "";
        private WinPoint _itemBuildDragStart;
        private double _itemBuildDragLeft, _itemBuildDragTop;

        // Barre d'erreur du tick
        private string? _lastTickErrorLogged;
        private DateTime? _tickErrorShownAt;

        // --- CARTE MINIMAP 2D (chemins de jungle) ---
        private bool _pathMinimapLoaded;
        private double _lastMinimapSize = 0;
        private Guid? _lastDrawnPathId;
        private ItemAdviceOverlay? _itemAdviceOverlay;

        // --- ALERTE RETOUR POSSIBLE (gate 20 min, refresh 60 s) ---
        private ComebackAssessment? _comeback;
        private string? _comebackObjSignature;
        private bool _comebackDragging;
        private WinPoint _comebackDragStart;
        private double _comebackDragLeft, _comebackDragTop;
        /// <summary>
        /// UpdateComeback collapses the comeback panel while gameTime is below this value. For
        /// example, at 1199 s the panel is collapsed, and at 1200 s it may show.
        /// </summary>
        private const double ComebackGateSeconds = 1200; // 20 minutes
        private const double ComebackRefreshSeconds = 60;
        /// <summary>
        /// Full width in pixels of the gauge. RenderComebackPanel scales it by the percentage.
        /// </summary>
        private const double ComebackGaugeWidth = 170;
        /// <summary>
        /// Only the first two ranked targets are rendered. Any further targets are dropped by Take.
        /// </summary>
        private const int ComebackTargetCount = 2;

        /// <summary>
        /// Parses a colour string such as "#RRGGBB" with ColorConverter. It then freezes the brush
        /// so it becomes immutable and can be shared by every render without being copied.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush FrozenBrush(string hex)
        {
            var b = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
            b.Freeze();
            return b;
        }

        /// <summary>
        /// Any band other than Facile or Moyen, including values added later, falls through to the
        /// difficult brush.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush BandBrush(ComebackBand band) =>
            band switch
            {
                ComebackBand.Facile => ComebackFacileBrush,
                ComebackBand.Moyen => ComebackMoyenBrush,
                _ => ComebackDifficileBrush,
            };

        /// <summary>
        /// Joins the six ally counters, a '#', then the six enemy counters into one string. A
        /// change in any single counter gives a different string, which UpdateComeback treats as a
        /// reason to recompute. For example, one more ally drake changes the first field from 2 to
        /// 3.
        /// </summary>
        private static string ObjectivesSignature(LiveGameService.TeamObjectivesData o) =>
            $"{o.Ally.Drakes}|{o.Ally.SoulReached}|{o.Ally.Herald}|{o.Ally.GrubPacks}|{o.Ally.Baron}|{o.Ally.Elder}" +
            $"#{o.Enemy.Drakes}|{o.Enemy.SoulReached}|{o.Enemy.Herald}|{o.Enemy.GrubPacks}|{o.Enemy.Baron}|{o.Enemy.Elder}";

        /// <summary>
        /// Probe 1 Hz : recalcule le diagnostic quand l'état comptable bouge, sinon ≤ 60 s.
        /// Masqué sous 20 min ou quand la fonction est désactivée.
        /// </summary>
        private void UpdateComeback(double gameTime)
        {
            // Any exception is logged at debug level and swallowed. The panel then keeps whatever
            // visibility and content it already had.
            try
            {
                if (!DisplayConfig.ShowComebackPanel || gameTime < ComebackGateSeconds)
                {
                    ComebackPanel.Visibility = Visibility.Collapsed;
                    return;
                }

                var obj = LiveGameService.GetTeamObjectives();
                string sig = ObjectivesSignature(obj);
                bool changed = sig != _comebackObjSignature;
                // _comebackLastRefresh starts at DateTime.MinValue, so the first check after the
                // gate always counts as stale.
                bool stale = (DateTime.Now - _comebackLastRefresh).TotalSeconds >= ComebackRefreshSeconds;

                if (_comeback == null || changed || stale)
                {
                    // The signature and timestamp are stored before the service calls. If
                    // GetGoldDiff then throws while an earlier assessment exists, nothing is
                    // retried until 60 s pass or the objectives change. When no assessment exists
                    // yet, it is retried on the next tick because _comeback is still null.
                    _comebackObjSignature = sig;
                    _comebackLastRefresh = DateTime.Now;
                    var diff = LiveGameService.GetGoldDiff();
                    var levels = LiveGameService.GetTeamLevels();
                    _comeback = ComebackAssessment.From(diff.TeamDiff, levels, obj);
                    _comebackTargets = TargetPriority.Rank(LiveGameService.GetEnemyTargets());
                    RenderComebackPanel();
                }

                // Runs on every tick past the gate, including ticks that reuse the cached
                // assessment.
                ComebackPanel.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LogWatcherService.LogDebug($"[ComebackProbe] {ex.Message}");
            }
        }

        private void RenderComebackPanel()
        {
            var c = _comeback;
            // _comeback is null until the first assessment. RelocalizeUi can call this method
            // before then, and in that case it does nothing.
            if (c == null) return;

            var brush = BandBrush(c.Band);
            var L = Loc.I.T.Overlay.Comeback;
            ComebackPercentText.Text = c.Percent.ToString();
            ComebackPercentText.Foreground = brush;
            ComebackBandText.Text = c.Band == ComebackBand.Facile ? L.BandFacile
                : c.Band == ComebackBand.Moyen ? L.BandMoyen : L.BandDifficile;
            ComebackBandText.Foreground = brush;

            ComebackGaugeFill.Background = brush;
            // Scales the gauge linearly with the percentage. For example, Percent 40 gives 170 ×
            // 40 / 100 = 68 px. The 100.0 makes the division floating-point.
            ComebackGaugeFill.Width = ComebackGaugeWidth * c.Percent / 100.0;

            // The target rows are cleared and rebuilt on every render, so a language change or a
            // new ranking replaces the old rows entirely.
            ComebackTargetsPanel.Children.Clear();
            foreach (var t in _comebackTargets.Take(ComebackTargetCount))
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 2) };
                row.Children.Add(new TextBlock
                {
                    Text = t.Champion,
                    Foreground = t.Verdict == TargetVerdict.Eviter ? ComebackMutedBrush : System.Windows.Media.Brushes.White,
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center,
                });
                row.Children.Add(new TextBlock
                {
                    Text = string.Format(L.ReasonSuffix, TargetReasonLabel(t.Reason)),
                    Foreground = ComebackMutedBrush,
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center,
                });
                ComebackTargetsPanel.Children.Add(row);
            }

            // When the ranking is empty, a single muted placeholder line is shown in place of the
            // target rows.
            if (ComebackTargetsPanel.Children.Count == 0)
            {
                ComebackTargetsPanel.Children.Add(new TextBlock
                {
                    Text = L.TargetsEmpty,
                    Foreground = ComebackMutedBrush,
                    FontSize = 11,
                });
            }
        }

        /// <summary>
        /// The reason strings are matched exactly, accents and dash included. Any other reason is
        /// shown unchanged without localization.
        /// </summary>
        private static string TargetReasonLabel(string reason) => reason switch
        {
            "Carry nourri" => Loc.I.T.Overlay.Comeback.ReasonCarryNourri,
            "Cible fragile" => Loc.I.T.Overlay.Comeback.ReasonCibleFragile,
            "Éviter — frontline" => Loc.I.T.Overlay.Comeback.ReasonFrontline,
            _ => reason,
        };
        /// <summary>
        /// Starts as an empty list, so RenderComebackPanel can call Take on it before the first
        /// ranking exists.
        /// </summary>
        private IReadOnlyList<TargetPriority> _comebackTargets = Array.Empty<TargetPriority>();
        private DateTime _comebackLastRefresh = DateTime.MinValue;

        // --- BARRE DES SORTS MESURÉE ---
        private SpellBar? _spellBar;
        private string? _spellBarKey;
        private double? _spellGlobalScale;
        private bool _spellBarProven;
        private int _spellBarAttempts;
        private DateTime _spellBarNextAttempt = DateTime.MinValue;
        private bool _spellBarDetecting;
        private bool _spellBarConfirmed;
        private double? _digitRatio; // null = non encore appris
        private readonly List<Rect> _spellValueInk = new List<Rect>();
        private readonly InterpolatedGameClock _friseClock = new InterpolatedGameClock(null, 0.25, 5d);
        private readonly DispatcherTimer _friseRenderTimer = new DispatcherTimer();
        /// <summary>
        /// Caps detection attempts for the spell bar.
        /// </summary>
        private const int SpellBarMaxAttempts = 3;
        private const string SpellBarLogSource = "barre de sorts";

        // --- CADRE COLONNE STATS ---
        internal const double StatsLabelColumnWidth = 88;
        internal const double StatsLabelFontSize = 12;
        private EpicSchedule? _lastSchedule;
        private DateTime _calibLastAttempt = DateTime.MinValue;
        private DateTime _calibNotBefore = DateTime.MinValue;
        private readonly DispatcherTimer _clickThroughTimer = new DispatcherTimer();

        // --- MASQUAGE ---
        private readonly HashSet<OverlayBlock> _hiddenThisGame = new HashSet<OverlayBlock>();
        private readonly DispatcherTimer _blockHiddenToastTimer = new DispatcherTimer();
        private readonly DispatcherTimer _runePageNoticeTimer = new DispatcherTimer();

        private readonly List<Rect> _minimapTimerInk = new List<Rect>();

        // --- DISPOSITION ---
        private const double TimelinePxPerSecond = 0.5;  // 1 s = 0.5 px
        private const double OrderChaosTopDefault = 10;
        private const double GoldDiffTopBelowTimeline = 100;
        private const double RecapTopBesideTimeline = 10;
        /// <summary>
        /// These offsets are measured from the horizontal screen centre. On a 1920-wide screen the
        /// centre is 960, so OrderPanel starts at 560 and ChaosPanel at 1040 with the default
        /// offsets.
        /// </summary>
        private const double OrderLeftOffsetDefault = -400;
        private const double ChaosLeftOffsetDefault = 80;
        private const double OrderLeftOffsetBeside = -595;
        private const double ChaosLeftOffsetBeside = 295;
        private const double PathCampRadiusRatio = 0.05;

        /// <summary>
        /// Repère x/y de l'éditeur de la carte de chemin → coordonnées de la minimap.
        /// </summary>
        private const double EditorToMinimapScaleX = 0.956422;
        private const double EditorToMinimapOffsetX = 0.027068;
        private const double EditorToMinimapScaleY = 1.011996;
        private const double EditorToMinimapOffsetY = -0.012703;

        /// <summary>
        /// Géométrie minimap retenue pour le match en cours, ou null.
        /// </summary>
        private MinimapGeometry _minimapGeometry;
        private Rect _minimapResolvedArea;

        private string? _minimapContextKey;
        private string? _minimapContextSignature;

        // Calage des timers en cours d'édition.
        private MinimapLayerOffset _layerOffsetDraft;
        private bool _adjustingTimersOnly = false;

        // --- CALIBRATION INTERACTIVE VISUELLE ---
        private string? _calibKey;

        /// <summary>
        /// Upper bound on minimap calibration attempts.
        /// </summary>
        private const int MaxCalibrationAttempts = 10;
        private MinimapCandidate _calibCandidate;
        private Rect _calibArea;
        private bool _calibDone;
        private bool _calibRunning;
        private int _calibAttempts;
        private int _calibFailed;
        /// <summary>True si déclenchée manuellement.</summary>
        private bool _calibManual;
        private bool _calibDeferred;
        private int _calibGeneration;

        /// <summary>
        /// WM_NCHITTEST and WM_MOUSEACTIVATE are Win32 message identifiers. GWL_EXSTYLE selects the
        /// extended window style. WS_EX_TRANSPARENT is the extended style bit that lets mouse input
        /// pass through the window.
        /// </summary>
        private const int WM_NCHITTEST = 0x0084;
        private HwndSource? _hwndSource;
        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private bool _clickThroughApplied = false;
        private (FrameworkElement panel, OverlayBlock block, Button btn)[]? _hideTargets;
        private bool _runePageNoticeDone = false;
        private bool _runePageNoticeCutByMask = false;

        /// <summary>
        /// These declarations bind the user32 entry points by name. GetCursorPos returns the cursor
        /// position in screen pixels.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        private static extern bool GetCursorPos(out NativePoint lpPoint);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW", SetLastError = true)]
        private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW", SetLastError = true)]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        // --- PANNEAU INTERACTIF ---
        private FrameworkElement[]? _interactiveElements;
        private FrameworkElement[]? _transparentBlocks;
        private readonly GameConfigWatch _configWatch = GameConfigWatch.ForInstalledGame();
        private readonly bool _minimapDebug = MinimapOverlayDebug.Enabled;
        private readonly StructureMeasurementSession _structureSession = new StructureMeasurementSession();
        private bool _configReadFailLogged = false;

        private const double PathListGap = 8;
        private bool _pathListZeroSizeLogged = false;

        // --- TOURELLE T4 ---
        private NexusTurretLayoutKey? _t4LayoutKey;
        private double _t4FontSize;

        public Overlay()
        {
            InitializeComponent();

            // The handler is an async lambda, so each tick awaits UpdateTimers without blocking
            // the dispatcher.
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += async (s, e) => await UpdateTimers();
            _timer.Start();

            // About 30 redraws per second keep the timeline smooth, independent of the 1 s data
            // tick.
            _friseRenderTimer.Interval = TimeSpan.FromMilliseconds(33);
            _friseRenderTimer.Tick += (s, e) => UpdateTimeline();
            _friseRenderTimer.Start();

            // The window covers the primary screen at its origin. Positions on the other monitors
            // are not covered.
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            Width = screenWidth;
            Height = screenHeight;
            Left = 0;
            Top = 0;

            double center = screenWidth / 2;
            Canvas.SetLeft(OrderPanel, center + OrderLeftOffsetDefault);
            Canvas.SetLeft(ChaosPanel, center + ChaosLeftOffsetDefault);

            // ActualHeight values are only meaningful after layout, so bottom placement waits for
            // Loaded. For example, with a window 1080 high and a panel 60 high, the panel's top
            // becomes 1010, leaving a 10 px margin.
            Loaded += (s, e) =>
            {
                Canvas.SetTop(SpellDamagePanel, ActualHeight - SpellDamagePanel.ActualHeight - 10);
                PositionTestDbBanner();
            };

            // Any setting value other than exactly "Horizontal" gives a vertical layout.
            EnemySpellsContainer.Orientation = SettingsService.EnemyTrackerOrientation == "Horizontal"
                ? Orientation.Horizontal
                : Orientation.Vertical;
            LoadTrackerPosition();
            InitDraggable();

            // These loads run inside the constructor on the UI thread. The already-started 1 s
            // timer cannot tick until the constructor returns, so the configuration is loaded
            // before the first UpdateTimers call.
            OverlayConfigService.Load();
            StatsConfigService.Load();
            JunglePathService.EnsureLoaded();
            ItemBuildService.EnsureLoaded();
            ResolveMinimapGeometry();

            // Subscriptions to service events and to OverlaySessionService requests. Each handler
            // runs when the corresponding service raises its event.
            MinimapDetectionService.CalibrationProposed += OnMinimapCalibrationProposed;
            SettingsService.OverlayLayoutReset += OnOverlayLayoutReset;
            OverlaySessionService.RestoreHiddenBlocksRequested += OnRestoreHiddenBlocks;
            OverlaySessionService.RecalibrateMinimapRequested += OnRecalibrateMinimap;
            OverlaySessionService.AdjustMinimapTimersRequested += OnAdjustMinimapTimers;
            StatsConfigService.ConfigChanged += OnStatsConfigChanged;
            // Tells the session service that the overlay is open.
            OverlaySessionService.SetOverlayOpen(true);

            _blockHiddenToastTimer.Interval = BlockHiddenToastDuration;
            _blockHiddenToastTimer.Tick += (s, e) => HideBlockHiddenToast();
            _runePageNoticeTimer.Interval = RunePageNoticeDuration;
            _runePageNoticeTimer.Tick += (s, e) => HideRunePageNotice();

            // SourceInitialized is the first point at which the window has an HWND. Both the
            // click-through hook and GameWindowService need that handle.
            SourceInitialized += (s, e) => InstallClickThroughHook();
            SourceInitialized += (s, e) => GameWindowService.Start(new WindowInteropHelper(this).Handle);

            // --- GESTION CLAVIER GLOBAL ---
            _keyboardHook = new GlobalKeyboardHook();
            // Each hook handler marshals its work through Dispatcher.Invoke, so the flags and UI
            // elements are touched on the window's thread.
            _keyboardHook.KeyDown += key =>
            {
                // Hold-to-show behaviour: KeyDown sets _lastTabState and refreshes the scoreboard
                // gold difference, and KeyUp clears it. The return stops the same key from also
                // acting as the shop toggle if both settings name one key.
                if (key == SettingsService.GoldDiffDetailKey)
                {
                    Dispatcher.Invoke(() =>
                    {
                        _lastTabState = true;
                        try
                        {
                            var diff = LiveGameService.GetGoldDiff();
                            if (diff != null) UpdateScoreboardGoldDiff(diff);
                        }
                        catch { }
                        ApplyOverlayVisibility();
                    });
                    return;
                }

                if (key == SettingsService.ShopToggleKey)
                {
                    Dispatcher.Invoke(() =>
                    {
                        // A held key raises repeated KeyDown events. _shopKeyDown blocks
                        // re-toggling until KeyUp resets it, so one physical press toggles shop
                        // mode exactly once.
                        if (_shopKeyDown) return;
                        _shopKeyDown = true;
                        _shopToggleActive = !_shopToggleActive;
                        ApplyOverlayVisibility();
                    });
                }
            };
            _keyboardHook.KeyUp += key =>
            {
                if (key == SettingsService.GoldDiffDetailKey)
                {
                    Dispatcher.Invoke(() =>
                    {
                        _lastTabState = false;
                        // Releasing the detail key always collapses the scoreboard gold canvas,
                        // whatever the KeyDown handler managed to draw.
                        ScoreboardGoldCanvas.Visibility = Visibility.Collapsed;
                        ApplyOverlayVisibility();
                    });
                    return;
                }

                if (key == SettingsService.ShopToggleKey)
                {
                    Dispatcher.Invoke(() =>
                    {
                        _shopKeyDown = false;
                    });
                }
            };

            // Each language change re-runs RelocalizeUi.
            Loc.I.LanguageChanged += OnLanguageChanged;
            UpdateTodoPanel();

            // Makes the window able to take keyboard focus and requests it once at construction.
            Focusable = true;
            Focus();
        }

        private void OnLanguageChanged(Lang lang)
        {
            RelocalizeUi();
        }

        public void RelocalizeUi()
        {
            // Redraws the comeback panel with the new language strings. It does nothing if no
            // assessment exists yet.
            RenderComebackPanel();
            // Emptying the stored render key means any comparison with a freshly computed key sees
            // a change, so the item build panel is treated as out of date.
            _itemBuildRenderKey = "";
            // The stats editor is rebuilt only while it is open. Otherwise it picks up the new
            // language the next time it is built.
            if (_statsEditing) BuildStatsEditor();
        }

        /// <summary>
        /// Shows the message and stack trace, then records the time shown. HideExpiredTickError
        /// uses that timestamp to decide when to clear the error.
        /// </summary>
        private void ShowTickError(Exception ex)
        {
                DebugText.Text = $"Erreur : {ex.Message}\n{ex.StackTrace}";
                DebugText.Visibility = Visibility.Visible;
                _tickErrorShownAt = DateTime.Now;
            }

        private void HideExpiredTickError()
        {
                // Returns at once when no error is shown. Resetting the timestamp to null below
                // makes later calls return immediately until ShowTickError runs again.
                if (!_tickErrorShownAt.HasValue) return;
                // The error stays visible until TickErrorDisplayDuration has fully passed since it
                // was shown.
                if (DateTime.Now - _tickErrorShownAt.Value < TickErrorDisplayDuration) return;
                _tickErrorShownAt = null;
                DebugText.Text = "";
                DebugText.Visibility = Visibility.Collapsed;
            }
    }
}
