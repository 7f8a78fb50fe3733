using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Forms = System.Windows.Forms;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Logiciel_Assistant_LOL.ViewModels;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class Overlay : Window, I18n.ILocalizable
    {
        #region Todo list
        /// <summary>
        /// Rebuilds the whole checklist on each call. With no active list the panel is hidden. When
        /// minimized, only the title is refreshed and the existing item rows are left as they are.
        /// </summary>
        private void UpdateTodoPanel()
        {
            var list = TodoService.ActiveList;
            if (list == null)
            {
                TodoPanel.Visibility = Visibility.Collapsed;
                return;
            }
            TodoPanel.Visibility = Visibility.Visible;
            TodoTitle.Text = list.Title;
            if (_todoMinimized)
            {
                TodoItemsPanel.Visibility = Visibility.Collapsed;
                return;
            }
            TodoItemsPanel.Visibility = Visibility.Visible;
            // Old checkboxes are discarded, so their handlers for earlier items go with them.
            TodoItemsPanel.Children.Clear();
            foreach (var item in list.Items)
            {
                var cb = new CheckBox
                {
                    IsChecked = item.IsChecked,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 2, 0, 2),
                    Foreground = new SolidColorBrush(Colors.White),
                    FontSize = StatsLabelFontSize,
                    Content = item.Text,
                    MaxWidth = 220,
                    Cursor = Cursors.Hand,
                };
                // The handlers are attached after the initializer has set IsChecked, so building
                // the list does not fire Checked or trigger a save. Each later toggle writes to
                // the item and persists the whole list right away.
                cb.Checked += (s, e) => { item.IsChecked = true; TodoService.Save(); };
                cb.Unchecked += (s, e) => { item.IsChecked = false; TodoService.Save(); };
                TodoItemsPanel.Children.Add(cb);
            }
        }

        private void TodoMinimize_Click(object sender, RoutedEventArgs e)
        {
            // This only switches visibility. When the panel is restored it shows the rows from the
            // last UpdateTodoPanel, which are not rebuilt here.
            _todoMinimized = !_todoMinimized;
            TodoMinimizeBtn.Content = _todoMinimized ? "+" : "−";
            TodoItemsPanel.Visibility = _todoMinimized ? Visibility.Collapsed : Visibility.Visible;
        }

        private void TodoReset_Click(object sender, RoutedEventArgs e)
        {
            // The rebuild after resetting is needed because the existing checkboxes still show the
            // old checked state.
            TodoService.ResetChecks();
            UpdateTodoPanel();
        }
        #endregion

        #region Live stats + edit mode
        /// <summary>
        /// Returns green when the player leads by more than epsilon, red when the player trails by
        /// more than epsilon, and null for a default colour. Example: levels 7 against 6 give a
        /// diff of 1, which is above 0.5, so the result is green.
        /// </summary>
        private static Color? StatColor(double diff, double epsilon)
        {
            if (diff > epsilon) return StatGreenColor;
            if (diff < -epsilon) return StatRedColor;
            return null;
        }

        /// <summary>
        /// Shows one label per enabled stat, rebuilt from scratch on each call. It stops early when
        /// there is no game data, while editing (so the editor rows stay in place), or when
        /// minimized.
        /// </summary>
        private void UpdateStatsPanel()
        {
            var cfg = StatsConfigService.Config;
            var stats = LiveGameService.GetActivePlayerData();
            double gameTime = LiveGameService.GetGameTime();

            // Before the game clock starts, or when no player data is available, the panel is
            // hidden, whatever the configuration says.
            if (stats == null || gameTime <= 0) { StatsPanel.Visibility = Visibility.Collapsed; return; }
            StatsPanel.Visibility = Visibility.Visible;
            if (_statsEditing) return;
            if (_statsMinimized) { StatsItemsPanel.Visibility = Visibility.Collapsed; return; }
            StatsItemsPanel.Visibility = Visibility.Visible;
            StatsItemsPanel.Children.Clear();

            // Rates are per gameMinutes, which is the game time divided by ComebackRefreshSeconds.
            double gameMinutes = gameTime / ComebackRefreshSeconds;
            // Every score starts at zero, so a missing player, team or property shows as 0 and is
            // not treated as an error.
            int myCs = 0, myVision = 0, myKills = 0, myDeaths = 0, myAssists = 0;
            int enemyCs = 0, enemyVision = 0, enemyKills = 0, enemyDeaths = 0, enemyAssists = 0, enemyLevel = 0;

            var pJson = LiveGameService.GetCachedPlayerList();
            if (pJson != null)
            {
                string localName = LiveGameService.GetLocalPlayerName();
                var allPlayers = pJson.RootElement.EnumerateArray().ToList();
                string localTeam = LiveGameService.GetLocalPlayerTeam();
                // Players are split by comparing each player's team string with the local team.
                // Any player whose team differs counts as an enemy.
                var team = allPlayers.Where(p => p.GetProperty("team").GetString() == localTeam).ToList();
                var enemies = allPlayers.Where(p => p.GetProperty("team").GetString() != localTeam).ToList();
                // The local player is matched by riotIdGameName within the own team. A player
                // without that property compares as an empty string.
                int myIndex = team.FindIndex(p => (p.TryGetProperty("riotIdGameName", out var n) ? n.GetString() : "") == localName);
                if (myIndex >= 0)
                {
                    var me = team[myIndex];
                    if (me.TryGetProperty("scores", out var s))
                    {
                        myCs = s.TryGetProperty("creepScore", out var v) ? v.GetInt32() : 0;
                        // The ward score is read as a double and truncated to an int, for example
                        // 12.8 becomes 12.
                        myVision = s.TryGetProperty("wardScore", out var vv) ? (int)vv.GetDouble() : 0;
                        myKills = s.TryGetProperty("kills", out var k) ? k.GetInt32() : 0;
                        myDeaths = s.TryGetProperty("deaths", out var d) ? d.GetInt32() : 0;
                        myAssists = s.TryGetProperty("assists", out var a) ? a.GetInt32() : 0;
                    }
                    // The opponent is chosen from the enemies' positions, and the result indexes
                    // the enemies list. A negative index means there is no opponent and leaves
                    // every enemy value at zero.
                    int enemyIndex = LiveGameService.LaneOpponentIndex(LiveGameService.PositionOf(me), myIndex, enemies.Select(LiveGameService.PositionOf).ToList());
                    if (cfg.CompareWithEnemy && enemyIndex >= 0)
                    {
                        var en = enemies[enemyIndex];
                        enemyLevel = en.TryGetProperty("level", out var lv) ? lv.GetInt32() : 0;
                        if (en.TryGetProperty("scores", out var s2))
                        {
                            enemyCs = s2.TryGetProperty("creepScore", out var v2) ? v2.GetInt32() : 0;
                            enemyVision = s2.TryGetProperty("wardScore", out var vv2) ? (int)vv2.GetDouble() : 0;
                            enemyKills = s2.TryGetProperty("kills", out var k2) ? k2.GetInt32() : 0;
                            enemyDeaths = s2.TryGetProperty("deaths", out var d2) ? d2.GetInt32() : 0;
                            enemyAssists = s2.TryGetProperty("assists", out var a2) ? a2.GetInt32() : 0;
                        }
                    }
                }
            }

            // Each enabled stat is shown as "mine | enemy" when comparison is on. Each has its own
            // colour threshold, so small gaps stay uncoloured.
            var hud = I18n.Loc.I.T.Overlay.Hud;
            if (cfg.ShowLevel)
            {
                var lvValArabe = stats.Level.ToString();
                Color? lvColor = null;
                // The level comparison is skipped while enemyLevel is 0, which happens when no
                // opponent was found. Because levels are integers, the 0.5 threshold colours any
                // difference.
                if (cfg.CompareWithEnemy && enemyLevel > 0)
                {
                    lvValArabe += $" | {enemyLevel}";
                    lvColor = StatColor(stats.Level - enemyLevel, 0.5);
                }
                AddLabelStat(hud.StatLevel, lvValArabe, lvColor);
            }
            if (cfg.ShowCS)
            {
                var csColor = cfg.CompareWithEnemy ? StatColor(myCs - enemyCs, 5) : null;
                AddLabelStat(hud.StatCs, cfg.CompareWithEnemy ? $"{myCs} | {enemyCs}" : myCs.ToString(), csColor);
            }
            if (cfg.ShowCSPerMin)
            {
                // A CS of 45 over 9 game minutes gives 5.0, formatted with one decimal in the UI
                // culture.
                double myCsM = gameMinutes > 0 ? myCs / gameMinutes : 0;
                string csmTxt = string.Format(I18n.Loc.I.Culture, "{0:F1}", myCsM);
                Color? csmColor = null;
                if (cfg.CompareWithEnemy)
                {
                    double enCsM = gameMinutes > 0 ? enemyCs / gameMinutes : 0;
                    csmTxt += string.Format(I18n.Loc.I.Culture, " | {0:F1}", enCsM);
                    csmColor = StatColor(myCsM - enCsM, 0.3);
                }
                AddLabelStat(hud.StatCsPerMin, csmTxt, csmColor);
            }
            if (cfg.ShowGoldPerMin)
            {
                var goldDiff = LiveGameService.GetGoldDiff();
                // Ally gold comes from the lane gold diff and falls back to the player's current
                // gold. The enemy side is shown only when lane data exists.
                double allyGold = goldDiff?.MyLane?.AllyGold ?? stats.CurrentGold;
                double myGpm = gameMinutes > 0 ? allyGold / gameMinutes : 0;
                string gpmTxt = string.Format(I18n.Loc.I.Culture, "{0:F0}", myGpm);
                Color? gpmColor = null;
                if (cfg.CompareWithEnemy && goldDiff?.MyLane != null)
                {
                    double enemyGpm = gameMinutes > 0 ? goldDiff.MyLane.EnemyGold / gameMinutes : 0;
                    gpmTxt += string.Format(I18n.Loc.I.Culture, " | {0:F0}", enemyGpm);
                    gpmColor = StatColor(myGpm - enemyGpm, 15);
                }
                AddLabelStat(hud.StatGoldPerMin, gpmTxt, gpmColor);
            }
            if (cfg.ShowKDA)
            {
                // With zero deaths the ratio is kills plus assists, which avoids a division by
                // zero. For example, 3/0/4 gives 7 and 3/2/4 gives 3.5.
                double kda = myDeaths == 0 ? myKills + myAssists : (double)(myKills + myAssists) / myDeaths;
                string kdaTxt = $"{myKills}/{myDeaths}/{myAssists}";
                Color? kdaColor = null;
                if (cfg.CompareWithEnemy)
                {
                    double enKda = enemyDeaths == 0 ? enemyKills + enemyAssists : (double)(enemyKills + enemyAssists) / enemyDeaths;
                    kdaTxt += $" | {enemyKills}/{enemyDeaths}/{enemyAssists}";
                    kdaColor = StatColor(kda - enKda, 0.3);
                }
                AddLabelStat(hud.StatKda, kdaTxt, kdaColor);
            }
            if (cfg.ShowVisionScore)
            {
                string visTxt = myVision.ToString();
                Color? visColor = null;
                if (cfg.CompareWithEnemy)
                {
                    visTxt += $" | {enemyVision}";
                    visColor = StatColor(myVision - enemyVision, 1);
                }
                AddLabelStat(hud.StatVision, visTxt, visColor);
            }
        }

        private void StatsMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Hiding the panel is disabled while editing, so this click only applies in the live
            // view.
            _statsMinimized = !_statsMinimized;
            StatsMinimizeBtn.Content = _statsMinimized ? "+" : "−";
            StatsItemsPanel.Visibility = _statsMinimized ? Visibility.Collapsed : Visibility.Visible;
        }

        private void StatsEdit_Click(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops the routed click from bubbling up to parent
            // elements.
            e.Handled = true;
            if (_statsEditing) EndStatsEdit(); else BeginStatsEdit();
        }

        private void BeginStatsEdit()
        {
            // Editing starts only when the panel is shown, which requires game data, and a second
            // call does nothing.
            if (_statsEditing || StatsPanel.Visibility != Visibility.Visible) return;
            _statsEditing = true;
            BuildStatsEditor();
            StatsItemsPanel.Visibility = Visibility.Collapsed;
            StatsEditorPanel.Visibility = Visibility.Visible;
            // Minimize is disabled so the hidden item panel cannot be toggled back on over the
            // editor. The Tag marks the button as active until EndStatsEdit clears it.
            StatsMinimizeBtn.IsEnabled = false;
            StatsEditButton.Tag = "True";
        }

        private void EndStatsEdit()
        {
            if (!_statsEditing) return;
            _statsEditing = false;
            StatsEditorPanel.Visibility = Visibility.Collapsed;
            StatsEditorRows.Children.Clear();
            StatsMinimizeBtn.IsEnabled = true;
            StatsEditButton.Tag = null;
            // The live rows must be rebuilt here because UpdateStatsPanel skipped them throughout
            // editing.
            UpdateStatsPanel();
        }

        private void BuildStatsEditor()
        {
            StatsEditorRows.Children.Clear();
            // Each option gets a row button. The row shows a check or a dot and is dimmed to 0.6
            // when off, and its Tag carries the option key for the click handler.
            foreach (string option in StatsConfigService.Options)
            {
                bool on = StatsConfigService.GetOption(option);
                var row = new Button
                {
                    Style = (Style)FindResource("OverlayStatsEditRow"),
                    Content = (on ? "✓  " : "·  ") + StatsOptionLabel(option),
                    Tag = option,
                    Opacity = on ? 1.0 : 0.6,
                };
                row.Click += StatsEditorRow_Click;
                StatsEditorRows.Children.Add(row);
            }
        }

        private void StatsEditorRow_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Only buttons whose Tag is a string are handled. Only the stored option changes here;
            // the row is redrawn by BuildStatsEditor, which OnStatsConfigChanged calls while
            // editing.
            if (sender is not Button { Tag: string option }) return;
            StatsConfigService.SetOption(option, !StatsConfigService.GetOption(option));
        }

        private static string StatsOptionLabel(string option)
        {
            var l = I18n.Loc.I.T.Stats.Config;
            // An option with no translation falls back to its raw key as the label.
            return option switch
            {
                "ShowCS" => l.Cs,
                "ShowCSPerMin" => l.CsPerMin,
                "ShowGoldPerMin" => l.GoldPerMin,
                "ShowKDA" => l.Kda,
                "ShowLevel" => l.Level,
                "ShowVisionScore" => l.VisionScore,
                "CompareWithEnemy" => l.CompareWithEnemy,
                _ => option,
            };
        }

        /// <summary>
        /// Can run off the UI thread, so the refresh is marshalled with a synchronous Invoke. While
        /// editing it redraws the check marks; otherwise it refreshes the live values.
        /// </summary>
        private void OnStatsConfigChanged()
        {
            void rafraichir()
            {
                if (_statsEditing) BuildStatsEditor();
                else UpdateStatsPanel();
            }
            if (Dispatcher.CheckAccess()) rafraichir();
            else Dispatcher.Invoke(new Action(rafraichir));
        }
        #endregion

        #region Visibilité + position
        private void ApplyOverlayConfig()
        {
            // Some panels are switched both ways here. Others are only forced hidden when
            // disabled, because their own update methods decide when to show them.
            var c = DisplayConfig;
            bool objectivesOn = c.ShowObjectiveTimers;
            OrderPanel.Visibility = objectivesOn ? Visibility.Visible : Visibility.Collapsed;
            ChaosPanel.Visibility = objectivesOn ? Visibility.Visible : Visibility.Collapsed;
            BaronNormalPanel.Visibility = c.ShowBaronTimer ? Visibility.Visible : Visibility.Collapsed;
            // Herald and voidgrub panels also stay hidden once those camps have disappeared.
            HeraldPanel.Visibility = c.ShowHeraldTimer && !_heraldDisappeared ? Visibility.Visible : Visibility.Collapsed;
            VoidgrubPanel.Visibility = c.ShowVoidgrubTimer && !_voidgrubsDisappeared ? Visibility.Visible : Visibility.Collapsed;
            NormalDrakePanel.Visibility = c.ShowDrakeTimer ? Visibility.Visible : Visibility.Collapsed;
            DrakeOrderPanel.Visibility = c.ShowDrakeScore ? Visibility.Visible : Visibility.Collapsed;
            DrakeChaosPanel.Visibility = c.ShowDrakeScore ? Visibility.Visible : Visibility.Collapsed;

            if (!c.ShowBaronBuff) BaronActivePanel.Visibility = Visibility.Collapsed;
            if (!c.ShowElderBuff) ElderActivePanel.Visibility = Visibility.Collapsed;
            // The enemy tracker is shown only when its option is on and _trackerGate.Verrouille is
            // true.
            EnemyTrackerBorder.Visibility = c.ShowEnemyTracker && _trackerGate.Verrouille ? Visibility.Visible : Visibility.Collapsed;
            if (!c.ShowGoldDiff) GoldDiffPanel.Visibility = Visibility.Collapsed;
            if (!c.ShowStatsPanel) StatsPanel.Visibility = Visibility.Collapsed;
            if (!c.ShowComebackPanel) ComebackPanel.Visibility = Visibility.Collapsed;
            if (!c.ShowTodoPanel) TodoPanel.Visibility = Visibility.Collapsed;
            if (!c.ShowSpellDamage)
            {
                // Cartouches + dernières valeurs effacées.
                SpellDamagePanel.Visibility = Visibility.Collapsed;
                HideSpellValues();
            }
            if (!c.ShowPathMinimap) PathMinimapPanel.Visibility = Visibility.Collapsed;
            if (!c.ShowPathList) PathListPanel.Visibility = Visibility.Collapsed;

            // The timeline view replaces the top objective bar and the drake timer, and moves the
            // Order/Chaos recaps beside the timeline. The default view restores both and uses the
            // default offsets.
            if (c.UseTimelineView)
            {
                TopObjectifsPanel.Visibility = Visibility.Collapsed;
                DrakeTimerPanel.Visibility = Visibility.Collapsed;
                TimelinePanel.Visibility = objectivesOn ? Visibility.Visible : Visibility.Collapsed;
                PositionTimeline();

                // Before the first layout pass ActualWidth is 0, so the primary screen width is
                // used to find the centre.
                double screenW = ActualWidth > 0 ? ActualWidth : SystemParameters.PrimaryScreenWidth;
                double centerX = screenW / 2;
                Canvas.SetLeft(ChaosPanel, centerX + ChaosLeftOffsetBeside);
                Canvas.SetLeft(OrderPanel, centerX + OrderLeftOffsetBeside);
                Canvas.SetTop(ChaosPanel, RecapTopBesideTimeline);
                Canvas.SetTop(OrderPanel, RecapTopBesideTimeline);
            }
            else
            {
                TimelinePanel.Visibility = Visibility.Collapsed;
                TopObjectifsPanel.Visibility = Visibility.Visible;
                DrakeTimerPanel.Visibility = Visibility.Visible;
                double screenW = ActualWidth > 0 ? ActualWidth : SystemParameters.PrimaryScreenWidth;
                double centerX = screenW / 2;
                Canvas.SetLeft(OrderPanel, centerX + OrderLeftOffsetDefault);
                Canvas.SetLeft(ChaosPanel, centerX + ChaosLeftOffsetDefault);
                Canvas.SetTop(OrderPanel, OrderChaosTopDefault);
                Canvas.SetTop(ChaosPanel, OrderChaosTopDefault);
            }
        }

        private void PositionTestDbBanner()
        {
            // This only ever shows the banner and never hides it.
            if (!AppConfig.IsTestDatabase) return;
            TestDbBanner.Visibility = Visibility.Visible;
        }

        private void PositionTimeline()
        {
            // Centres the bar horizontally at the top. A 1920-pixel width and the 560 default bar
            // give a left edge at (1920 - 560) / 2 = 680.
            double screenW = ActualWidth > 0 ? ActualWidth : SystemParameters.PrimaryScreenWidth;
            double barW = TimelineCanvas.Width > 0 ? TimelineCanvas.Width : 560;
            Canvas.SetLeft(TimelinePanel, (screenW - barW) / 2);
            Canvas.SetTop(TimelinePanel, 0);
        }
        #endregion

        #region Frise chronologique
        /// <summary>
        /// Redraws the whole canvas on each call. It needs a visible panel, a schedule and an
        /// initialized clock; otherwise the previous drawing stays.
        /// </summary>
        private void UpdateTimeline()
        {
            if (!TimelinePanel.IsVisible) return;
            var sched = _lastSchedule;
            if (sched == null || !_friseClock.IsInitialized) return;

            TimelineCanvas.Children.Clear();
            double w = TimelineCanvas.Width > 0 ? TimelineCanvas.Width : 560;
            double h = TimelineCanvas.Height > 0 ? TimelineCanvas.Height : 96;
            double centerX = w / 2.0;
            // With the 96-pixel default height, the upper row (baron, herald, voidgrub) sits at
            // about 26.9 and the dragon row at about 69.1, either side of the axis at 48.
            double topY = h * 0.28;
            double bottomY = h * 0.72;
            double now = _friseClock.Now();

            DrawTimelineAxis(w, h, centerX);

            // The dragon uses its schedule's icon when set; otherwise it uses the generic one. Its
            // colour comes from its own state.
            string dragonIconPath = sched.Dragon.IconPath ?? "/Images/Monster/_dragon.png";
            DrawEpic(sched.Baron, topY, centerX, now, w, "/Images/Monster/_baronnashor.png", TimelineTopColor);
            DrawEpic(sched.Herald, topY, centerX, now, w, "/Images/Monster/_riftherald.png", TimelineTopColor);
            DrawEpic(sched.Voidgrub, topY, centerX, now, w, "/Images/Monster/_voidgrub.png", TimelineTopColor);
            DrawEpic(sched.Dragon, bottomY, centerX, now, w, dragonIconPath, TimelineDragonColor(sched.Dragon));
        }

        /// <summary>
        /// Draws a faint horizontal axis at mid height, then a vertical gold line and a triangle at
        /// arrowX marking the present moment.
        /// </summary>
        private void DrawTimelineAxis(double w, double h, double arrowX)
        {
            double midY = h / 2.0;
            TimelineCanvas.Children.Add(new Line
            {
                X1 = 0, Y1 = midY, X2 = w, Y2 = midY,
                Stroke = new SolidColorBrush(Color.FromArgb(0x55, 0xFF, 0xFF, 0xFF)),
                StrokeThickness = 1,
            });
            // Vertical arrow + downward triangle = "now", at center
            var gold = new SolidColorBrush(Color.FromRgb(0xEF, 0x9F, 0x27));
            TimelineCanvas.Children.Add(new Line
            {
                X1 = arrowX, Y1 = 0, X2 = arrowX, Y2 = h,
                Stroke = gold, StrokeThickness = 2,
            });
            // The triangle is 12 pixels wide and 9 pixels deep and points down from the top edge.
            TimelineCanvas.Children.Add(new Polygon
            {
                Points = new PointCollection { new Point(arrowX - 6, 0), new Point(arrowX + 6, 0), new Point(arrowX, 9) },
                Fill = gold,
            });
        }

        /// <summary>
        /// Shared across all overlays and keyed by the path as given. Only package-relative images
        /// are cached here.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, BitmapImage> _localImageCache = new();

        private static BitmapImage LoadImageSource(string path)
        {
            if (!Uri.TryCreate(path, UriKind.Absolute, out Uri? external))
            {
                if (_localImageCache.TryGetValue(path, out var cached)) return cached;
                string rel = path.StartsWith("/") ? path : "/" + path;
                var fromPack = new BitmapImage(new Uri("pack://application:,,," + rel, UriKind.Absolute));
                _localImageCache[path] = fromPack;
                return fromPack;
            }
            var img = new BitmapImage(external);
            img.DownloadFailed += (_, e) => LogImageFailure(external.ToString(), e.ErrorException);
            img.DecodeFailed += (_, e) => LogImageFailure(external.ToString(), e.ErrorException);
            return img;
        }

        /// <summary>
        /// Holds the URLs already reported, so each failing URL is logged once per process.
        /// </summary>
        private static readonly HashSet<string> _loggedImageFailures = new();

        private static void LogImageFailure(string url, Exception? ex)
        {
            // The lock guards the shared set. Add returns false for a URL already present, which
            // ends the call before logging.
            lock (_loggedImageFailures) { if (!_loggedImageFailures.Add(url)) return; }
            App.LogError("Overlay.LoadImageSource[" + url + "]", ex);
        }

        /// <summary>
        /// Places one objective on its row. Despawned objectives are skipped, live ones get a bar,
        /// and upcoming ones get a chip placed by time.
        /// </summary>
        private void DrawEpic(EpicState st, double rowY, double arrowX, double now, double w,
            string iconPath, Color color)
        {
            if (st.Despawned) return;

            if (st.IsLive)
            {
                DrawLiveBar(st, rowY, arrowX, now, iconPath, color);
                return;
            }
            if (!st.NextSpawnGameTime.HasValue) return;
            double secAway = st.NextSpawnGameTime.Value - now;
            // Time maps linearly to x around the arrow. A spawn 60 seconds ahead lands 60 ×
            // TimelinePxPerSecond pixels right of centre, and past times fall to the left.
            double stripX = arrowX + secAway * TimelinePxPerSecond;
            // A chip whose centre would fall outside the canvas width is not drawn.
            if (stripX < 0 || stripX > w) return;

            var marker = BuildMarkerChip(iconPath, st.TimerText, color);
            // The chip must be measured first; an element that has not been measured reports a
            // zero DesiredSize, which would place it off centre.
            marker.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Chip glissé tel que son centre visuel tombe sur stripX — row vertical centered.
            Canvas.SetLeft(marker, stripX - marker.DesiredSize.Width / 2);
            Canvas.SetTop(marker, rowY - marker.DesiredSize.Height / 2);
            TimelineCanvas.Children.Add(marker);
        }
        #endregion
    }
}
