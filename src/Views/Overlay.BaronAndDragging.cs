/*
 * Drives several overlay widgets. After a Baron kill it shows a countdown for the buff and marks
 * which champions on the killing team have died since the kill; otherwise it shows the Baron
 * respawn countdown. It also makes several panels draggable. Each panel has its own dragging flag,
 * start mouse point and start left/top: mouse down records them and captures the mouse, move
 * applies the offset, and up releases the capture and saves the new position to SettingsService
 * only when CommitPanelDrop returns true. LoadTrackerPosition restores the saved positions, and
 * LoadPlayerSpells places the spell damage panel once through a chain of fallbacks.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Logiciel_Assistant_LOL.Models;
using System.Windows.Input;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class Overlay : Window, Logiciel_Assistant_LOL.I18n.ILocalizable
    {
        /// <summary>
        /// Runs once per refresh with gameTime in seconds. The per-Baron state lives in
        /// _baronState, _baronLostBuff and _baronChampionsBuilt, so each call continues the
        /// previous call's work unless the recorded kill time has changed.
        /// </summary>
        private async Task UpdateBaronBuff(double gameTime)
        {
            var lastBaronKill = Logiciel_Assistant_LOL.Services.LiveGameService.GetLastBaronKill();
            var playerList = Logiciel_Assistant_LOL.Services.LiveGameService.GetCachedPlayerList();
            
            // With no Baron kill recorded, only the normal panel shows, and BaronTimer is left as
            // it was.
            if (!lastBaronKill.HasValue)
            {
                BaronNormalPanel.Visibility = Visibility.Visible;
                BaronActivePanel.Visibility = Visibility.Collapsed;
                return;
            }
            
            // Item1 is the kill time in game seconds and Item2 is the killing team, which later
            // picks whose champion icons are shown.
            var killData = lastBaronKill.Value;
            double killTime = killData.Item1;
            string killerTeam = killData.Item2;
            
            // Nouveau Baron → reset
            if (_baronState == null || _baronState.ElderKillTime != killTime)
            {
                // A kill time different from the stored one means a new Baron. Clearing the lost
                // set keeps deaths from the previous buff from carrying over, and resetting the
                // built flag makes the next active tick rebuild the icons for the new killer team.
                // The state reuses the ElderBuffState type with a fixed 180-second duration.
                _baronLostBuff.Clear();
                _baronState = new Logiciel_Assistant_LOL.Models.ElderBuffState
                {
                    ElderActive = true,
                    KillerTeam = killerTeam,
                    ElderKillTime = killTime,
                    BuffDuration = 180.0
                };
                _baronChampionsBuilt = false;
            }
            
            // The remaining time comes from the state object. When it reaches zero or less, the
            // else branch switches back to the respawn timer.
            double buffTimeLeft = _baronState.TimeLeft(gameTime);
            
            if (buffTimeLeft > 0)
            {
                BaronNormalPanel.Visibility = Visibility.Collapsed;
                BaronActivePanel.Visibility = Visibility.Visible;
                
                // The value is truncated to whole seconds before the integer division. For
                // example, 95.7 becomes 95, giving 1 minute and 35 seconds, shown as "1:35"
                // because D2 pads the seconds.
                int mins = (int)buffTimeLeft / 60;
                int secs = (int)buffTimeLeft % 60;
                BaronBuffTimer.Text = $"{mins}:{secs:D2}";
                // The buff timer turns red below 30 seconds and stays purple otherwise. A new
                // brush is created on every tick.
                BaronBuffTimer.Foreground = buffTimeLeft < 30 
                    ? new SolidColorBrush(Colors.Red) 
                    : new SolidColorBrush(Color.FromRgb(139, 77, 168));
                
                // Construire ou mettre à jour les champions
                if (!_baronChampionsBuilt)
                {
                    // The flag is set before building, so later ticks only update the icons in
                    // place. If playerList was null at that moment, the panel stays empty, because
                    // updates never add children.
                    _baronChampionsBuilt = true;
                    BuildBaronChampions(killerTeam, playerList);
                }
                else
                {
                    // Update kills en place (sans reconstruire l'UI)
                    UpdateBaronChampionsStatus(killerTeam, playerList);
                }
            }
            else
            {
                BaronNormalPanel.Visibility = Visibility.Visible;
                BaronActivePanel.Visibility = Visibility.Collapsed;
                
                // The respawn countdown uses a 360-second interval from the last Baron kill time.
                // When GetTimeLeft returns no value, the label reads "Live".
                var baronCDTime = Logiciel_Assistant_LOL.Services.LiveGameService.GetLastBaronKillTime();
                var timeLeft = Logiciel_Assistant_LOL.Services.LiveGameService.GetTimeLeft(baronCDTime, 360, gameTime);
                if (timeLeft.HasValue)
                {
                    int mins = (int)timeLeft.Value / 60;
                    int secs = (int)timeLeft.Value % 60;
                    BaronTimer.Text = $"{mins}:{secs:D2}";
                }
                else
                {
                    BaronTimer.Text = "Live";
                }
            }
            
            // Nothing is awaited for real. The method runs synchronously, and this line only
            // matches the async Task signature.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Clears the panel first so a rebuild never duplicates icons. It then adds one 36x36 grid
        /// per player, in the order GetTeamPlayersStatus returns them. UpdateBaronChampionsStatus
        /// depends on that order because it matches grids to players by index.
        /// </summary>
        private void BuildBaronChampions(string team, JsonDocument? playerList)
        {
            BaronChampionsPanel.Children.Clear();
            if (playerList == null) return;
            
            var players = Logiciel_Assistant_LOL.Services.LiveGameService.GetTeamPlayersStatus(team, playerList);
            foreach (var (champName, iconUrl, isDead) in players)
            {
                var grid = new System.Windows.Controls.Grid
                {
                    Width = 36,
                    Height = 36,
                    Margin = new System.Windows.Thickness(2)
                };
                
                // A dead player's icon is dimmed to 30% opacity. The champion name goes into Tag.
                var img = new System.Windows.Controls.Image
                {
                    Width = 36,
                    Height = 36,
                    Source = LoadImageSource(iconUrl),
                    Opacity = isDead ? 0.3 : 1.0,
                    Tag = champName
                };
                grid.Children.Add(img);
                
                // A red cross becomes the grid's second child. The update method uses "more than
                // one child" to mean a cross is present.
                if (isDead)
                {
                    grid.Children.Add(new System.Windows.Controls.TextBlock
                    {
                        Text = "✕",
                        Foreground = System.Windows.Media.Brushes.Red,
                        FontSize = 16,
                        FontWeight = System.Windows.FontWeights.Bold,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    });
                }
                
                BaronChampionsPanel.Children.Add(grid);
            }
        }

        /// <summary>
        /// Matches players to existing grids by position rather than by name. The loop stops at the
        /// shorter of the two counts, so extra players are ignored and extra grids are left as they
        /// are.
        /// </summary>
        private void UpdateBaronChampionsStatus(string team, JsonDocument? playerList)
        {
            if (playerList == null) return;

            var players = Logiciel_Assistant_LOL.Services.LiveGameService.GetTeamPlayersStatus(team, playerList);
            
            // Mettre à jour les icônes existantes
            for (int i = 0; i < BaronChampionsPanel.Children.Count && i < players.Count; i++)
            {
                if (BaronChampionsPanel.Children[i] is Grid grid)
                {
                    var (champName, _, isDead) = players[i];
                    // A death is added to the lost set and never removed until a new Baron clears
                    // it. A champion who dies during the buff therefore stays marked after
                    // respawning.
                    if (isDead) _baronLostBuff.Add(champName);
                    
                    bool lost = _baronLostBuff.Contains(champName);
                    
                    // Child 0 is always the icon image created by BuildBaronChampions.
                    if (grid.Children[0] is Image img)
                        img.Opacity = lost ? 0.3 : 1.0;
                    
                    // Adds the cross only when the grid holds just the image, so repeated ticks
                    // don't stack crosses.
                    if (lost && grid.Children.Count == 1)
                    {
                        grid.Children.Add(new System.Windows.Controls.TextBlock
                        {
                            Text = "✕",
                            Foreground = System.Windows.Media.Brushes.Red,
                            FontSize = 16,
                            FontWeight = System.Windows.FontWeights.Bold,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center
                        });
                    }
                    else if (!lost && grid.Children.Count > 1)
                    {
                        // Removes the cross for a champion not in the lost set. That set is filled
                        // only here, so a player shown as dead when the icons were built loses the
                        // cross once the next tick reports them alive.
                        grid.Children.RemoveAt(1);
                    }
                }
            }
        }
        
        // Hit‑test walker : true si le clic provient d'un contrôle interactif
        // (CheckBox, bouton) → le drag du panel cède la place à l'interaction normale.
        private bool IsClickOnInteractiveElement(DependencyObject source, UIElement container)
        {
            // Walks up the visual tree from the clicked element and stops at the container or at
            // the root. A CheckBox or Button anywhere on that path blocks the drag. A null source
            // skips the loop and returns false.
            for (DependencyObject? cur = source; cur != null && cur != container;
                 cur = VisualTreeHelper.GetParent(cur))
            {
                if (cur is CheckBox || cur is Button) return true;
            }
            return false;
        }

        #region Draggable Tracker

        /// <summary>
        /// Wires up dragging for every movable panel. Positions are measured against the window
        /// rather than the panel, so the offset stays correct while the panel moves under the
        /// cursor. For example, a panel at left 100 grabbed at x 300 and moved to x 340 ends at
        /// left 140. Only the enemy tracker is clamped to the window edges.
        /// </summary>
        private void InitDraggable()
        {
            EnemyTrackerBorder.MouseLeftButtonDown += OnTrackerMouseDown;
            EnemyTrackerBorder.MouseMove += OnTrackerMouseMove;
            EnemyTrackerBorder.MouseLeftButtonUp += OnTrackerMouseUp;
            EnemyTrackerBorder.Cursor = System.Windows.Input.Cursors.SizeAll;

            // To-do panel dragging (ignoré lors d'un clic sur la CheckBox)
            TodoPanel.MouseLeftButtonDown += (s, e) =>
            {
                // Clicks on a CheckBox or Button inside the panel are left to that control, and no
                // drag starts.
                if (IsClickOnInteractiveElement(e.OriginalSource as DependencyObject, TodoPanel))
                    return;
                _todoDragging = true;
                _todoDragStart = e.GetPosition(this);
                _todoDragLeft = Canvas.GetLeft(TodoPanel);
                _todoDragTop = Canvas.GetTop(TodoPanel);
                // Capturing the mouse keeps move and up events coming to the panel even when the
                // cursor leaves it during a fast drag.
                TodoPanel.CaptureMouse();
            };
            TodoPanel.MouseMove += (s, e) =>
            {
                if (!_todoDragging) return;
                var pos = e.GetPosition(this);
                Canvas.SetLeft(TodoPanel, _todoDragLeft + (pos.X - _todoDragStart.X));
                Canvas.SetTop(TodoPanel, _todoDragTop + (pos.Y - _todoDragStart.Y));
            };
            TodoPanel.MouseLeftButtonUp += (s, e) =>
            {
                if (!_todoDragging) return;
                _todoDragging = false;
                TodoPanel.ReleaseMouseCapture();
                // The panel and its start position go to CommitPanelDrop. When it returns false,
                // the settings keep their previous values.
                if (!CommitPanelDrop(TodoPanel, _todoDragLeft, _todoDragTop)) return;
                Logiciel_Assistant_LOL.Services.SettingsService.TodoPanelLeft = Canvas.GetLeft(TodoPanel);
                Logiciel_Assistant_LOL.Services.SettingsService.TodoPanelTop = Canvas.GetTop(TodoPanel);
            };

            // Stats mini panel dragging
            StatsPanel.MouseLeftButtonDown += (s, e) =>
            {
                if (IsClickOnInteractiveElement(e.OriginalSource as DependencyObject, StatsPanel))
                    return;
                _statsDragging = true;
                _statsDragStart = e.GetPosition(this);
                _statsDragLeft = Canvas.GetLeft(StatsPanel);
                _statsDragTop = Canvas.GetTop(StatsPanel);
                StatsPanel.CaptureMouse();
            };
            StatsPanel.MouseMove += (s, e) =>
            {
                if (!_statsDragging) return;
                var pos = e.GetPosition(this);
                Canvas.SetLeft(StatsPanel, _statsDragLeft + (pos.X - _statsDragStart.X));
                Canvas.SetTop(StatsPanel, _statsDragTop + (pos.Y - _statsDragStart.Y));
            };
            StatsPanel.MouseLeftButtonUp += (s, e) =>
            {
                if (!_statsDragging) return;
                _statsDragging = false;
                StatsPanel.ReleaseMouseCapture();
                if (!CommitPanelDrop(StatsPanel, _statsDragLeft, _statsDragTop)) return;
                Logiciel_Assistant_LOL.Services.SettingsService.StatsPanelLeft = Canvas.GetLeft(StatsPanel);
                Logiciel_Assistant_LOL.Services.SettingsService.StatsPanelTop = Canvas.GetTop(StatsPanel);
            };

            // Comeback warning panel dragging (same UX as the stats mini panel)
            ComebackPanel.MouseLeftButtonDown += (s, e) =>
            {
                if (IsClickOnInteractiveElement(e.OriginalSource as DependencyObject, ComebackPanel))
                    return;
                _comebackDragging = true;
                _comebackDragStart = e.GetPosition(this);
                _comebackDragLeft = Canvas.GetLeft(ComebackPanel);
                _comebackDragTop = Canvas.GetTop(ComebackPanel);
                ComebackPanel.CaptureMouse();
            };
            ComebackPanel.MouseMove += (s, e) =>
            {
                if (!_comebackDragging) return;
                var pos = e.GetPosition(this);
                Canvas.SetLeft(ComebackPanel, _comebackDragLeft + (pos.X - _comebackDragStart.X));
                Canvas.SetTop(ComebackPanel, _comebackDragTop + (pos.Y - _comebackDragStart.Y));
            };
            ComebackPanel.MouseLeftButtonUp += (s, e) =>
            {
                if (!_comebackDragging) return;
                _comebackDragging = false;
                ComebackPanel.ReleaseMouseCapture();
                if (!CommitPanelDrop(ComebackPanel, _comebackDragLeft, _comebackDragTop)) return;
                Logiciel_Assistant_LOL.Services.SettingsService.ComebackPanelLeft = Canvas.GetLeft(ComebackPanel);
                Logiciel_Assistant_LOL.Services.SettingsService.ComebackPanelTop = Canvas.GetTop(ComebackPanel);
            };

            // Path List Panel dragging
            PathListPanel.MouseLeftButtonDown += (s, e) =>
            {
                if (IsClickOnInteractiveElement(e.OriginalSource as DependencyObject, PathListPanel))
                    return;
                _pathListDragging = true;
                _pathListDragStart = e.GetPosition(this);
                _pathListDragLeft = Canvas.GetLeft(PathListPanel);
                _pathListDragTop = Canvas.GetTop(PathListPanel);
                PathListPanel.CaptureMouse();
            };
            PathListPanel.MouseMove += (s, e) =>
            {
                if (!_pathListDragging) return;
                var pos = e.GetPosition(this);
                Canvas.SetLeft(PathListPanel, _pathListDragLeft + (pos.X - _pathListDragStart.X));
                Canvas.SetTop(PathListPanel, _pathListDragTop + (pos.Y - _pathListDragStart.Y));
            };
            PathListPanel.MouseLeftButtonUp += (s, e) =>
            {
                if (!_pathListDragging) return;
                _pathListDragging = false;
                PathListPanel.ReleaseMouseCapture();
                if (!CommitPanelDrop(PathListPanel, _pathListDragLeft, _pathListDragTop)) return;
                Logiciel_Assistant_LOL.Services.SettingsService.PathListPanelLeft = Canvas.GetLeft(PathListPanel);
                Logiciel_Assistant_LOL.Services.SettingsService.PathListPanelTop = Canvas.GetTop(PathListPanel);
                // The moved flag is what lets LoadTrackerPosition apply the saved coordinates.
                // Until the user drags this panel once, it keeps its layout position.
                Logiciel_Assistant_LOL.Services.SettingsService.PathListPanelMoved = true;
            };

            // The item build panel's saved position is applied here rather than in
            // LoadTrackerPosition.
            Canvas.SetLeft(ItemBuildPanel, Logiciel_Assistant_LOL.Services.SettingsService.ItemBuildPanelLeft);
            Canvas.SetTop(ItemBuildPanel, Logiciel_Assistant_LOL.Services.SettingsService.ItemBuildPanelTop);
            // Only the header starts and receives the drag, but the offset moves the whole
            // ItemBuildPanel. The header holds the mouse capture.
            ItemBuildHeader.MouseLeftButtonDown += (s, e) =>
            {
                if (IsClickOnInteractiveElement(e.OriginalSource as DependencyObject, ItemBuildHeader))
                    return;
                _itemBuildDragging = true;
                _itemBuildDragStart = e.GetPosition(this);
                _itemBuildDragLeft = Canvas.GetLeft(ItemBuildPanel);
                _itemBuildDragTop = Canvas.GetTop(ItemBuildPanel);
                ItemBuildHeader.CaptureMouse();
            };
            ItemBuildHeader.MouseMove += (s, e) =>
            {
                if (!_itemBuildDragging) return;
                var pos = e.GetPosition(this);
                Canvas.SetLeft(ItemBuildPanel, _itemBuildDragLeft + (pos.X - _itemBuildDragStart.X));
                Canvas.SetTop(ItemBuildPanel, _itemBuildDragTop + (pos.Y - _itemBuildDragStart.Y));
            };
            ItemBuildHeader.MouseLeftButtonUp += (s, e) =>
            {
                if (!_itemBuildDragging) return;
                _itemBuildDragging = false;
                ItemBuildHeader.ReleaseMouseCapture();
                if (!CommitPanelDrop(ItemBuildPanel, _itemBuildDragLeft, _itemBuildDragTop)) return;
                Logiciel_Assistant_LOL.Services.SettingsService.ItemBuildPanelLeft = Canvas.GetLeft(ItemBuildPanel);
                Logiciel_Assistant_LOL.Services.SettingsService.ItemBuildPanelTop = Canvas.GetTop(ItemBuildPanel);
            };
        }

        /// <summary>
        /// Unlike the other panels, the tracker has no interactive-element check, so any left click
        /// on it starts a drag. Marking the event handled stops it from bubbling to parent
        /// elements.
        /// </summary>
        private void OnTrackerMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _isDragging = true;
            _dragStartPoint = e.GetPosition(this);
            _dragStartLeft = Canvas.GetLeft(EnemyTrackerBorder);
            _dragStartTop = Canvas.GetTop(EnemyTrackerBorder);
            EnemyTrackerBorder.CaptureMouse();
            e.Handled = true;
        }

        private void OnTrackerMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!_isDragging) return;
            Point point = e.GetPosition(this);
            double newX = _dragStartLeft + (point.X - _dragStartPoint.X);
            double newY = _dragStartTop + (point.Y - _dragStartPoint.Y);

            // Bornage aux bords de la fenêtre
            newX = Math.Max(0, Math.Min(newX, this.ActualWidth - EnemyTrackerBorder.ActualWidth));
            newY = Math.Max(0, Math.Min(newY, this.ActualHeight - EnemyTrackerBorder.ActualHeight));

            Canvas.SetLeft(EnemyTrackerBorder, newX);
            Canvas.SetTop(EnemyTrackerBorder, newY);
            e.Handled = true;
        }

        private void OnTrackerMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!_isDragging) return;
            _isDragging = false;
            EnemyTrackerBorder.ReleaseMouseCapture();
            e.Handled = true;
            // The tracker's position is saved only when the drop is committed.
            if (!CommitPanelDrop(EnemyTrackerBorder, _dragStartLeft, _dragStartTop)) return;
            SaveTrackerPosition(Canvas.GetLeft(EnemyTrackerBorder), Canvas.GetTop(EnemyTrackerBorder));
            // Also persist the spell panel's current position.
            Logiciel_Assistant_LOL.Services.SettingsService.SpellPanelLeft = Canvas.GetLeft(SpellDamagePanel);
            Logiciel_Assistant_LOL.Services.SettingsService.SpellPanelTop = Canvas.GetTop(SpellDamagePanel);
        }

        private void LoadTrackerPosition()
        {
            // Settings are loaded before any property is read, so the panels get stored values
            // rather than defaults.
            Logiciel_Assistant_LOL.Services.SettingsService.Load();
            Canvas.SetLeft(EnemyTrackerBorder, Logiciel_Assistant_LOL.Services.SettingsService.TrackerLeft);
            Canvas.SetTop(EnemyTrackerBorder, Logiciel_Assistant_LOL.Services.SettingsService.TrackerTop);
            Canvas.SetLeft(TodoPanel, Logiciel_Assistant_LOL.Services.SettingsService.TodoPanelLeft);
            Canvas.SetTop(TodoPanel, Logiciel_Assistant_LOL.Services.SettingsService.TodoPanelTop);
            Canvas.SetLeft(StatsPanel, Logiciel_Assistant_LOL.Services.SettingsService.StatsPanelLeft);
            Canvas.SetTop(StatsPanel, Logiciel_Assistant_LOL.Services.SettingsService.StatsPanelTop);
            Canvas.SetLeft(ComebackPanel, Logiciel_Assistant_LOL.Services.SettingsService.ComebackPanelLeft);
            Canvas.SetTop(ComebackPanel, Logiciel_Assistant_LOL.Services.SettingsService.ComebackPanelTop);
            // The path list panel is positioned from settings only after it has been dragged at
            // least once, as recorded by the moved flag.
            if (Logiciel_Assistant_LOL.Services.SettingsService.PathListPanelMoved)
            {
                Canvas.SetLeft(PathListPanel, Logiciel_Assistant_LOL.Services.SettingsService.PathListPanelLeft);
                Canvas.SetTop(PathListPanel, Logiciel_Assistant_LOL.Services.SettingsService.PathListPanelTop);
            }
            // Sinon : le panel garde sa position XAML
        }

        /// <summary>
        /// Only sets the two SettingsService properties.
        /// </summary>
        private void SaveTrackerPosition(double left, double top)
        {
            Logiciel_Assistant_LOL.Services.SettingsService.TrackerLeft = left;
            Logiciel_Assistant_LOL.Services.SettingsService.TrackerTop = top;
        }

        #endregion

        #region Spell Damage Detection

        /// <summary>
        /// Does its work at most once. _spellsLoaded is set only after a non-empty spell list comes
        /// back, so a missing champion or an empty result lets a later call try again. Returns
        /// without action while the spell damage display is off.
        /// </summary>
        private async Task LoadPlayerSpells()
        {
            if (_spellsLoaded) return;
            if (!DisplayConfig.ShowSpellDamage) return;
            
            string? playerChamp = Logiciel_Assistant_LOL.Services.LiveGameService.GetLocalPlayerChampion();
            if (string.IsNullOrEmpty(playerChamp)) return;
            
            string champKey = Logiciel_Assistant_LOL.Services.LiveGameService.NormalizeChampionName(playerChamp);
            _playerSpells = await Logiciel_Assistant_LOL.Services.LiveGameService.GetChampionSpells(champKey);
            
            if (_playerSpells == null || _playerSpells.Length == 0) return;
            _spellsLoaded = true;
            
            // Base AD is refreshed for the champion's current level, or for level 1 when no active
            // player data is available.
            await Logiciel_Assistant_LOL.Services.LiveGameService.RefreshBaseAD(champKey,
                Logiciel_Assistant_LOL.Services.LiveGameService.GetActivePlayerData()?.Level ?? 1);
            
            // Position: saved spot first, then HP bar detection, then spell detection,
            // then the reset backup, and finally a default spot relative to the window.
            await Dispatcher.InvokeAsync(async () =>
            {
                // A saved position is used only when both coordinates are strictly positive. Zero
                // is treated as "never saved", so a panel saved exactly at left 0 or top 0 falls
                // through to detection.
                double savedL = Logiciel_Assistant_LOL.Services.SettingsService.SpellPanelLeft;
                double savedT = Logiciel_Assistant_LOL.Services.SettingsService.SpellPanelTop;
                if (savedL > 0 && savedT > 0)
                {
                    Canvas.SetLeft(SpellDamagePanel, savedL);
                    Canvas.SetTop(SpellDamagePanel, savedT);
                }
                else
                {
                    Point? hpBar = await Logiciel_Assistant_LOL.Services.SpellDetectionService.DetectHPBarPositionAsync();
                    if (hpBar.HasValue)
                    {
                        // The panel is offset 17.5 to the left of the detected HP bar X and placed
                        // 9.25% of the window height above the bottom edge. In a 1080-high window,
                        // top is 1080 − 99.9 = 980.1.
                        double left = hpBar.Value.X - 17.5;
                        double top = this.ActualHeight - this.ActualHeight * 0.0925;
                        Canvas.SetLeft(SpellDamagePanel, left);
                        Canvas.SetTop(SpellDamagePanel, top);
                        Logiciel_Assistant_LOL.Services.SettingsService.SpellPanelLeft = left;
                        Logiciel_Assistant_LOL.Services.SettingsService.SpellPanelTop = top;
                        // A detected position is saved like a manual placement, and the reset
                        // backup is discarded so it won't override this position later.
                        Logiciel_Assistant_LOL.Services.SettingsService.DiscardSpellPanelResetBackup();
                    }
                    else
                    {
                        Point? spellPos = await Logiciel_Assistant_LOL.Services.SpellDetectionService.DetectSpellPosition(champKey);
                        if (spellPos.HasValue)
                        {
                            // The fallback detection returns a point that is applied and saved as
                            // is, with no offsets.
                            Canvas.SetLeft(SpellDamagePanel, spellPos.Value.X);
                            Canvas.SetTop(SpellDamagePanel, spellPos.Value.Y);
                            Logiciel_Assistant_LOL.Services.SettingsService.SpellPanelLeft = spellPos.Value.X;
                            Logiciel_Assistant_LOL.Services.SettingsService.SpellPanelTop = spellPos.Value.Y;
                            Logiciel_Assistant_LOL.Services.SettingsService.DiscardSpellPanelResetBackup();
                        }
                        else
                        {
                            // When both detections fail, a stored reset backup is applied. It is
                            // not written back as the saved spell panel position.
                            var backup = Logiciel_Assistant_LOL.Services.SettingsService.RestoreSpellPanelResetBackup();
                            if (backup != null)
                            {
                                Canvas.SetLeft(SpellDamagePanel, backup.Left);
                                Canvas.SetTop(SpellDamagePanel, backup.Top);
                            }
                            else
                            {
                                // The last fallback centres the panel horizontally, assuming a
                                // width near 260, and places it 155 above the bottom. In a
                                // 1920x1080 window that gives left 830 and top 925.
                                Canvas.SetLeft(SpellDamagePanel, this.ActualWidth / 2 - 130);
                                Canvas.SetTop(SpellDamagePanel, this.ActualHeight - 155);
                            }
                        }
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        #endregion

    }
}
