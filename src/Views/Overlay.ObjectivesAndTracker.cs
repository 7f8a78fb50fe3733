/*
 * Drives the overlay's objective timers and its enemy summoner-spell tracker, all from data cached
 * by LiveGameService. ApplyOverlayVisibility hides MainCanvas while the shop-scoreboard mask is
 * on, except the gold panels, and restores the saved visibilities when the mask lifts. The
 * voidgrub and herald updates turn kill events into ORDER/CHAOS results by looking up each
 * killer's team in the player list, then reveal team panels with ShowPanelFromTop.
 * LoadEnemyTracker lets _trackerGate decide when the enemy list is complete enough to build rows,
 * and each spell button hands its overlay and label to its EnemySummoner so UpdateSpellTimer can
 * refresh them later. UpdateElderBuff keeps the current elder kill in _elderState, builds the
 * champion cells once per kill and then updates them by index.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class Overlay : Window, Logiciel_Assistant_LOL.I18n.ILocalizable
    {

        /// <summary>
        /// Meant to be called repeatedly; it acts on both the mask's current state and whether a
        /// snapshot is held in _maskSaved, so calling it again with no change in state only repeats
        /// the collapse.
        /// </summary>
        private void ApplyOverlayVisibility()
        {
            // Pendant le shop-scoreboard, tout MainCanvas est masqué sauf
            // GoldDiffPanel et ScoreboardGoldCanvas.
            if (ScoreboardShopMaskActive)
            {
                // The snapshot is taken only when the mask first turns on; retaking it on later
                // calls would record the Collapsed values set below, and lifting the mask would
                // then leave everything hidden.
                if (!_maskApplied)
                {
                    // Une notification de page de runes en cours est coupée
                    // par le masque, puis réaffichée à sa levée.
                    if (RunePageNotice.Visibility == Visibility.Visible && _runePageNoticeTimer.IsEnabled)
                    {
                        // Stopping the timer keeps it from firing while the notice is hidden; the
                        // flag records that the notice must be shown again when the mask lifts.
                        _runePageNoticeTimer.Stop();
                        _runePageNoticeCutByMask = true;
                    }

                    // Sauvegarde l'état courant de visibilité, sauf pour
                    // GoldDiffPanel, ScoreboardGoldCanvas, BlockHiddenToast
                    // et RunePageNotice.
                    _maskSaved.Clear();
                    // The four excluded elements are never written back from the snapshot;
                    // RunePageNotice comes back only through _runePageNoticeCutByMask further
                    // down.
                    foreach (UIElement child in MainCanvas.Children)
                    {
                        if (child == GoldDiffPanel
                            || child == ScoreboardGoldCanvas
                            || child == BlockHiddenToast
                            || child == RunePageNotice)
                        {
                            continue;
                        }
                        _maskSaved[child] = child.Visibility;
                    }
                    _maskApplied = true;

                    // Le bouton "hide" de GoldDiffPanel est caché pendant le
                    // shop-scoreboard.
                    GoldDiffHideBtn.Visibility = Visibility.Collapsed;
                }

                // Runs on every call while the mask is on, not only the first, so any element
                // another update made visible during the mask is collapsed again. BlockHiddenToast
                // and RunePageNotice are collapsed here too.
                foreach (UIElement child in MainCanvas.Children)
                {
                    if (child == GoldDiffPanel || child == ScoreboardGoldCanvas) continue;
                    child.Visibility = Visibility.Collapsed;
                }
            }
            else if (_maskApplied)
            {
                // Only the saved children are restored; a child added to MainCanvas after the
                // snapshot keeps whatever visibility it has now.
                foreach (var kvp in _maskSaved)
                {
                    kvp.Key.Visibility = kvp.Value;
                }
                _maskSaved.Clear();
                _maskApplied = false;
                GoldDiffHideBtn.Visibility = Visibility.Visible;

                // The notice is shown again and its timer restarted, so it gets another display
                // period after being cut by the mask.
                if (_runePageNoticeCutByMask)
                {
                    _runePageNoticeCutByMask = false;
                    RunePageNotice.Visibility = Visibility.Visible;
                    _runePageNoticeTimer.Start();
                }
            }
        }

        /// <summary>
        /// Static service events keep a reference to their handlers, so each subscription is
        /// removed here; otherwise the closed window would stay reachable and its handlers would
        /// keep running. The session service is told the overlay is closed, and the child
        /// item-advice window is closed with it.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _timer.Stop();
            _friseRenderTimer.Stop();
            _clickThroughTimer.Stop();
            _keyboardHook?.Dispose();
            GameWindowService.Stop();
            I18n.Loc.I.LanguageChanged -= OnLanguageChanged;
            MinimapDetectionService.CalibrationProposed -= OnMinimapCalibrationProposed;
            SettingsService.OverlayLayoutReset -= OnOverlayLayoutReset;
            _blockHiddenToastTimer.Stop();
            _runePageNoticeTimer.Stop();
            OverlaySessionService.RestoreHiddenBlocksRequested -= OnRestoreHiddenBlocks;
            OverlaySessionService.RecalibrateMinimapRequested -= OnRecalibrateMinimap;
            OverlaySessionService.AdjustMinimapTimersRequested -= OnAdjustMinimapTimers;
            StatsConfigService.ConfigChanged -= OnStatsConfigChanged;
            OverlaySessionService.SetOverlayOpen(false);
            _itemAdviceOverlay?.Close();
            _itemAdviceOverlay = null;
            base.OnClosed(e);
        }

        /// <summary>
        /// One-shot because of _voidgrubsDisappeared: the opacity fades over 300 ms while the width
        /// shrinks to 0 over 400 ms, and the panel is collapsed only when the longer shrink
        /// finishes. Nothing in this method resets the flag.
        /// </summary>
        private void HideVoidgrubsWithAnimation()
        {
            if (_voidgrubsDisappeared) return;
            _voidgrubsDisappeared = true;

            var fade = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(300)
            };

            var shrink = new DoubleAnimation
            {
                From = VoidgrubPanel.ActualWidth,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(400),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };

            shrink.Completed += (s, e) =>
            {
                VoidgrubPanel.Visibility = Visibility.Collapsed;
            };

            VoidgrubPanel.BeginAnimation(OpacityProperty, fade);
            VoidgrubPanel.BeginAnimation(WidthProperty, shrink);
        }

        /// <summary>
        /// Same one-shot fade-and-shrink sequence as the voidgrub panel, guarded by
        /// _heraldDisappeared.
        /// </summary>
        private void HideHeraldWithAnimation()
        {
            if (_heraldDisappeared) return;
            _heraldDisappeared = true;

            var fade = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(300)
            };

            var shrink = new DoubleAnimation
            {
                From = HeraldPanel.ActualWidth,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(400),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };

            shrink.Completed += (s, e) =>
            {
                HeraldPanel.Visibility = Visibility.Collapsed;
            };

            HeraldPanel.BeginAnimation(OpacityProperty, fade);
            HeraldPanel.BeginAnimation(WidthProperty, shrink);
        }

        /// <summary>
        /// The panel starts 20 px above its layout position and fully transparent, then slides down
        /// and fades in over 350 ms. Any RenderTransform the panel had before is replaced.
        /// </summary>
        private void ShowPanelFromTop(StackPanel panel)
        {
            panel.Visibility = Visibility.Visible;

            var translateY = new TranslateTransform(0, -20);
            panel.RenderTransform = translateY;

            var slideDown = new DoubleAnimation
            {
                From = -20,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(350),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            panel.Opacity = 0;
            var fadeIn = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(350)
            };

            translateY.BeginAnimation(TranslateTransform.YProperty, slideDown);
            panel.BeginAnimation(OpacityProperty, fadeIn);
        }

        /// <summary>
        /// Counts HordeKill events per team. A killer whose team resolves to neither ORDER nor
        /// CHAOS, or an event without KillerName, is not counted. The event document's root must
        /// contain an Events array, because GetProperty throws when the property is absent.
        /// </summary>
        private void UpdateVoidgrubScore()
        {
            var data = LiveGameService.GetCachedEventData();
            var playerList = LiveGameService.GetCachedPlayerList();
            if (data == null || playerList == null) return;

            int orderCount = 0, chaosCount = 0;

            foreach (var ev in data.RootElement.GetProperty("Events").EnumerateArray())
            {
                if ((ev.GetProperty("EventName").GetString() ?? "") == "HordeKill")
                {
                    if (ev.TryGetProperty("KillerName", out var killer))
                    {
                        var team = LiveGameService.GetTeamFromPlayerList(playerList, killer.GetString() ?? "");
                        if (team == "ORDER") orderCount++;
                        else if (team == "CHAOS") chaosCount++;
                    }
                }
            }

            int totalKills = orderCount + chaosCount;
            double gameTime = LiveGameService.GetGameTime();

            // Counts are shown only when the total is a whole multiple of 3 or game time has
            // reached 470 s. Example: 4 kills at 400 s gives 4 % 3 = 1 and fails both tests, so
            // nothing changes. 6 kills passes the first test. At 470 s or later, any count passes.
            bool wholeWaveKilled = totalKills > 0 && totalKills % 3 == 0;
            bool lateEnough = gameTime >= 470.0;

            if (!wholeWaveKilled && !lateEnough) return;

            // A team panel appears only once that team has at least one kill; after that its
            // number is rewritten on every call that passes the gate.
            if (orderCount > 0)
            {
                VoidgrubOrderCount.Text = orderCount.ToString();
                if (VoidgrubOrderPanel.Visibility != Visibility.Visible)
                    ShowPanelFromTop(VoidgrubOrderPanel);
            }

            if (chaosCount > 0)
            {
                VoidgrubChaosCount.Text = chaosCount.ToString();
                if (VoidgrubChaosPanel.Visibility != Visibility.Visible)
                    ShowPanelFromTop(VoidgrubChaosPanel);
            }
        }

        /// <summary>
        /// Any event name containing HeraldKill counts, and only whether each team has one is
        /// recorded, not how many. This method shows panels but never hides them.
        /// </summary>
        private void UpdateHeraldScore()
        {
            var data = LiveGameService.GetCachedEventData();
            var playerList = LiveGameService.GetCachedPlayerList();
            if (data == null || playerList == null) return;

            bool orderKill = false, chaosKill = false;

            foreach (var ev in data.RootElement.GetProperty("Events").EnumerateArray())
            {
                var eventName = ev.GetProperty("EventName").GetString() ?? "";
                if (eventName.Contains("HeraldKill"))
                {
                    if (ev.TryGetProperty("KillerName", out var killer))
                    {
                        var team = LiveGameService.GetTeamFromPlayerList(playerList, killer.GetString() ?? "");
                        if (team == "ORDER") orderKill = true;
                        else if (team == "CHAOS") chaosKill = true;
                    }
                }
            }

            // Show order panel if order killed and not already shown
            if (orderKill && HeraldOrderPanel.Visibility != Visibility.Visible)
                ShowPanelFromTop(HeraldOrderPanel);

            // Show chaos panel if chaos killed and not already shown
            if (chaosKill && HeraldChaosPanel.Visibility != Visibility.Visible)
                ShowPanelFromTop(HeraldChaosPanel);
        }

        /// <summary>
        /// Called repeatedly. Each call either returns early without locking the tracker or
        /// rebuilds every row from the enemy list.
        /// </summary>
        private async System.Threading.Tasks.Task LoadEnemyTracker()
        {
            // Aucune tentative une fois le tracker verrouillé.
            if (_trackerGate.Verrouille) return;
            try
            {
                var enemies = await LiveGameService.GetEnemyPlayers();

                // Le verrouillage ne s'engage que lorsque portraits et noms
                // sont résolus, voir EnemyTrackerGate.
                var decision = _trackerGate.Evaluer(enemies, out var entitesNonResolues);

                // Playerlist lue trop tôt (portraits ou noms pas tous encore
                // résolus) : relecture au prochain tick, pas de verrouillage.
                if (decision == EnemyTrackerGate.Decision.Patienter) return;

                // Retenter means the gate will allow more attempts; the attempt count is logged
                // each time, together with the unresolved entities.
                if (decision == EnemyTrackerGate.Decision.Retenter)
                {
                    App.LogError(
                        $"Overlay.LoadEnemyTracker[tentative {_trackerGate.Tentatives}/{EnemyTrackerGate.MaxTentatives}]",
                        new InvalidOperationException(
                            $"playerlist lue trop tôt — entité(s) non résolue(s) : " +
                            $"{string.Join(" ; ", entitesNonResolues)}. Pas de " +
                            $"verrouillage, relecture au prochain tick."));
                    return;
                }

                // Any decision other than the two above lets the rows be built. When unresolved
                // entities remain after the gate stops retrying, they are logged and the rows are
                // built anyway.
                if (entitesNonResolues.Count > 0)
                {
                    App.LogError(
                        $"Overlay.LoadEnemyTracker[abandon après {_trackerGate.Tentatives} tentatives]",
                        new InvalidOperationException(
                            $"entité(s) toujours non résolue(s) : " +
                            $"{string.Join(" ; ", entitesNonResolues)}. Tracker " +
                            $"affiché en l'état — portrait vide, mais cooldowns " +
                            $"lisibles."));
                }

                // _enemies keeps the same EnemyPlayer objects whose spells receive the overlays
                // built below, so later timer updates reach these controls.
                _enemies = enemies;

                // Clearing the container first means a rebuild replaces the old rows instead of
                // adding to them.
                EnemySpellsContainer.Children.Clear();
                EnemySpellsContainer.IsHitTestVisible = true;
                EnemyTrackerBorder.Visibility = Visibility.Visible;

                foreach (var enemy in enemies)
                {
                    EnemySpellsContainer.Children.Add(BuildEnemyRow(enemy));
                }
            }
            catch (Exception ex)
            {
                // Une même exception répétée à chaque tick n'est journalisée
                // qu'une fois : on journalise seulement au changement de
                // nature d'erreur.
                var cleErreur = ex.GetType().FullName + ": " + ex.Message;
                // Example: the same exception type and message on every tick produces one log
                // entry; a different message changes the key and is logged again.
                if (cleErreur != _lastTrackerErrorLogged)
                {
                    _lastTrackerErrorLogged = cleErreur;
                    App.LogError("Overlay.LoadEnemyTracker", ex);
                }
            }
        }

        /// <summary>
        /// Each row runs across the container's direction. In a horizontal container every enemy
        /// becomes a vertical column with 4 px side margins; in a vertical container every enemy
        /// becomes a horizontal row with 2 px top and bottom margins.
        /// </summary>
        private StackPanel BuildEnemyRow(EnemyPlayer enemy)
        {
            bool isHorizontal = EnemySpellsContainer.Orientation == Orientation.Horizontal;

            var row = new StackPanel
            {
                Orientation = isHorizontal ? Orientation.Vertical : Orientation.Horizontal,
                Margin = new Thickness(isHorizontal ? 4 : 0, isHorizontal ? 0 : 2, isHorizontal ? 4 : 0, isHorizontal ? 0 : 2)
            };

            // Le portrait occupe la première position de la rangée, avant les
            // deux sorts.
            var portrait = new Image
            {
                Width = 36,
                Height = 36,
                Source = LoadImageSource(enemy.ChampionIconPath),
                Margin = isHorizontal
                    ? new Thickness(0, 0, 0, 2)   // horizontal: marge verticale en dessous de l'icône
                    : new Thickness(0, 0, 4, 0),  // vertical: marge horizontale à plat
            };
            row.Children.Add(portrait);

            row.Children.Add(BuildSpellButton(enemy.Spell1));
            row.Children.Add(BuildSpellButton(enemy.Spell2));

            return row;
        }

        /// <summary>
        /// Builds a 36 px clickable spell icon and stacks a dark overlay with a centred countdown
        /// label on it in a Grid. The spell object is kept in Tag.
        /// </summary>
        private Border BuildSpellButton(EnemySummoner spell)
        {
            var button = new Border
            {
                Width = 36,
                Height = 36,
                Margin = new Thickness(3, 0, 3, 0),
                CornerRadius = new CornerRadius(4),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Cursor = Cursors.Hand,
                IsHitTestVisible = true,
                Tag = spell
            };

            var grid = new Grid();

            var image = new Image
            {
                Source = LoadImageSource(spell.IconPath),
                Width = 36, Height = 36
            };
            grid.Children.Add(image);

            // The overlay starts collapsed and ignores hit testing, so clicks on it still reach
            // the button.
            var overlay = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(180, 0, 0, 0)),
                CornerRadius = new CornerRadius(4),
                Visibility = Visibility.Collapsed,
                IsHitTestVisible = false
            };

            var timerLabel = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = Brushes.White,
                FontSize = 13,
                FontWeight = FontWeights.Bold
            };
            overlay.Child = timerLabel;
            grid.Children.Add(overlay);

            button.Child = grid;

            // A click stamps UsedAt with local time only when the spell is not already on
            // cooldown, so clicking again during a cooldown does not restart it. Marking the event
            // handled keeps the press from bubbling to parent elements.
            button.MouseLeftButtonDown += (s, e) =>
            {
                if (!spell.IsOnCooldown)
                {
                    spell.UsedAt = DateTime.Now;
                    spell.OverlayBorder.Visibility = Visibility.Visible;
                }
                e.Handled = true;
            };

            // The click handler reads spell.OverlayBorder only when a click happens, so assigning
            // it here, after the handler is attached, is enough for the handler to find this
            // overlay.
            spell.OverlayBorder = overlay;
            spell.TimerLabel = timerLabel;

            return button;
        }

        /// <summary>
        /// Spells whose button has not been built yet have no overlay or label and are skipped.
        /// </summary>
        private void UpdateSpellTimer(EnemySummoner spell)
        {
            if (spell.OverlayBorder == null || spell.TimerLabel == null) return;

            if (spell.IsOnCooldown)
            {
                // Rounding up keeps the label above zero until the cooldown ends. Example: 12.2 s
                // left shows 13, and 0.4 s left shows 1. TimeLeft must have a value whenever
                // IsOnCooldown is true.
                var time = (int)Math.Ceiling(spell.TimeLeft.Value);
                spell.TimerLabel.Text = time.ToString();
                spell.OverlayBorder.Visibility = Visibility.Visible;
            }
            else
            {
                spell.OverlayBorder.Visibility = Visibility.Collapsed;
                // Clearing UsedAt once the cooldown is over resets the spell so the next click can
                // start a new one.
                spell.UsedAt = null;
            }
        }

        /// <summary>
        /// Returns a 32 px icon with a 4 px right margin. With animate set, it starts 20 px below
        /// its place and invisible, then slides up and fades in over 350 ms.
        /// </summary>
        private UIElement BuildDrakeIcon(string iconPath, bool animate = false)
        {
            var icon = new Image
            {
                Width = 32,
                Height = 32,
                Source = LoadImageSource(iconPath),
                Margin = new Thickness(0, 0, 4, 0)
            };

            if (animate)
            {
                icon.Opacity = 0;

                var translateY = new TranslateTransform(0, 20);
                icon.RenderTransform = translateY;

                var slideUp = new DoubleAnimation
                {
                    From = 20,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(350),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                translateY.BeginAnimation(TranslateTransform.YProperty, slideUp);

                var fadeIn = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = TimeSpan.FromMilliseconds(350)
                };
                icon.BeginAnimation(OpacityProperty, fadeIn);
            }

            return icon;
        }

        /// <summary>
        /// Contains no awaits except the completed task at the end, so it runs synchronously. With
        /// no elder kill recorded, the normal drake panel is shown and the elder panel is hidden.
        /// </summary>
        private async Task UpdateElderBuff(double gameTime)
        {
            var lastElderKill = LiveGameService.GetLastElderKill();
            var playerList = LiveGameService.GetCachedPlayerList();

            if (!lastElderKill.HasValue)
            {
                NormalDrakePanel.Visibility = Visibility.Visible;
                ElderActivePanel.Visibility = Visibility.Collapsed;
                return;
            }

            var (killTime, killerTeam) = lastElderKill.Value;

            // A different kill time means a new elder kill: the lost-buff set is emptied, the buff
            // state is set for 150 s, and the champion cells are rebuilt on the next pass through
            // the active branch.
            if (_elderState == null || _elderState.ElderKillTime != killTime)
            {
                _elderLostBuff.Clear();
                _elderState = new ElderBuffState
                {
                    ElderActive = true,
                    KillerTeam = killerTeam,
                    ElderKillTime = killTime,
                    BuffDuration = 150
                };
                _elderChampionsBuilt = false;
            }

            double timeLeft = _elderState.TimeLeft(gameTime);

            if (timeLeft > 0)
            {
                NormalDrakePanel.Visibility = Visibility.Collapsed;
                ElderActivePanel.Visibility = Visibility.Visible;

                // The cast happens before the division. Example: 95.7 s becomes 95, shown as 1:35.
                // The text turns red below 30 s.
                int minutes = (int)timeLeft / 60;
                int seconds = (int)timeLeft % 60;
                ElderBuffTimer.Text = $"{minutes}:{seconds:D2}";
                ElderBuffTimer.Foreground = timeLeft < 30
                    ? new SolidColorBrush(Colors.Red)
                    : new SolidColorBrush(Color.FromRgb(255, 221, 0));

                // The cells are built once per elder kill; later calls only update them, because
                // the update matches cells to players by position.
                if (!_elderChampionsBuilt)
                {
                    _elderChampionsBuilt = true;
                    BuildElderChampions(killerTeam, playerList);
                }
                else
                {
                    UpdateElderChampionsStatus(killerTeam, playerList);
                }
            }
            else
            {
                NormalDrakePanel.Visibility = Visibility.Visible;
                ElderActivePanel.Visibility = Visibility.Collapsed;

                // The next elder is due 360 s after the last kill. Example: kill at 1500 s, now
                // 1700 s gives 160 s, shown as 2:40. Once that time passes the text reads Live,
                // and the icon and colour are left as they were.
                double nextElder = killTime + 360 - gameTime;
                if (nextElder > 0)
                {
                    int minutes = (int)nextElder / 60;
                    int seconds = (int)nextElder % 60;
                    DrakeTimer.Text = $"{minutes}:{seconds:D2}";
                    DrakeTimer.Foreground = new SolidColorBrush(Color.FromRgb(255, 221, 0));
                    DrakeIcon.Source = LoadImageSource("/Images/Monster/_elderdrake.png");
                }
                else
                {
                    DrakeTimer.Text = "Live";
                }
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// The panel is cleared before the null check, so a null player list leaves it empty. Cells
        /// are added in the order GetTeamPlayersStatus returns, which is the order
        /// UpdateElderChampionsStatus relies on.
        /// </summary>
        private void BuildElderChampions(string team, JsonDocument playerList)
        {
            ElderChampionsPanel.Children.Clear();
            if (playerList == null) return;

            foreach (var (championName, iconPath, isDead) in LiveGameService.GetTeamPlayersStatus(team, playerList))
            {
                var cell = new Grid
                {
                    Width = 36,
                    Height = 36,
                    Margin = new Thickness(2)
                };

                var icon = new Image
                {
                    Width = 36,
                    Height = 36,
                    Source = LoadImageSource(iconPath),
                    Opacity = isDead ? 0.3 : 1,
                    Tag = championName
                };
                cell.Children.Add(icon);

                // A champion dead at build time is dimmed and crossed, but is not added to
                // _elderLostBuff here. If they respawn before the next update, that update removes
                // the cross.
                if (isDead)
                {
                    cell.Children.Add(new TextBlock
                    {
                        Text = "✕",
                        Foreground = Brushes.Red,
                        FontSize = 16,
                        FontWeight = FontWeights.Bold,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    });
                }

                ElderChampionsPanel.Children.Add(cell);
            }
        }

        /// <summary>
        /// Matches each cell to a status entry by index and stops at the shorter of the two lists.
        /// </summary>
        private void UpdateElderChampionsStatus(string team, JsonDocument playerList)
        {
            if (playerList == null) return;

            var status = LiveGameService.GetTeamPlayersStatus(team, playerList);

            for (int i = 0; i < ElderChampionsPanel.Children.Count && i < status.Count; i++)
            {
                if (ElderChampionsPanel.Children[i] is not Grid cell) continue;

                var (championName, _, isDead) = status[i];
                // A champion who dies during the buff stays in the set after respawning, until a
                // new elder kill clears it, so the mark stays for the rest of the buff.
                if (isDead) _elderLostBuff.Add(championName);

                bool lostBuff = _elderLostBuff.Contains(championName);

                if (cell.Children[0] is Image icon)
                    icon.Opacity = lostBuff ? 0.3 : 1;

                // A cell holding only its icon has no cross yet. The second child, when present,
                // is the cross, which is removed once the champion no longer counts as having lost
                // the buff.
                if (lostBuff && cell.Children.Count == 1)
                {
                    cell.Children.Add(new TextBlock
                    {
                        Text = "✕",
                        Foreground = Brushes.Red,
                        FontSize = 16,
                        FontWeight = FontWeights.Bold,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    });
                }
                else if (!lostBuff && cell.Children.Count > 1)
                {
                    cell.Children.RemoveAt(1);
                }
            }
        }
    }
}
