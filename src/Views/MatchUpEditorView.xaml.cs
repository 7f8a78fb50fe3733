/*
 * Edits one match-up: the user picks allied and enemy champions with their levels, roles and item
 * builds, then sees stat comparisons and can request a text analysis. The constructor starts an
 * async load of champion data, then fills the name and mode boxes and rebuilds the slot cards. The
 * _loading flag keeps the XAML change handlers from writing back into the model during that load.
 * Every card edit writes into _currentMatchUp and, when every slot holds a champion, calls
 * RefreshResults, which rebuilds the whole results panel from scratch. The analysis section keeps
 * its quota, button and running state in fields, so a rebuild, a quota fetch and an analysis in
 * progress don't overwrite each other's button states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class MatchUpEditorView : UserControl, I18n.IVolatileEdit
    {
        /// <summary>
        /// Native Desktop Window Manager call, used only by the champion picker to recolor its
        /// title bar and border; its return code is ignored.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);
        private const int DWMWA_CAPTION_COLOR = 35;
        private const int DWMWA_BORDER_COLOR = 34;

        /// <summary>
        /// Item stat keys whose values are fractions rather than flat amounts. AddStatsComparison
        /// multiplies these by 100 before drawing their bars, so 0.25 against 0.10 shows as 25 vs
        /// 10 instead of both printing as 0 under the whole-number format of AddStatBar.
        /// </summary>
        private static readonly HashSet<string> PercentItemStats = new()
        {
            "PercentArmorPenetrationMod",
            "PercentMagicPenetrationMod",
            "PercentCooldownMod",
            "PercentLifeStealMod",
            "OmniVamp",
            "Tenacity",
            "PercentHealingMod"
        };

        /// Couleur du bouton de role (poste riot).
        private static readonly Dictionary<string, Color> _roleColors = new()
        {
            ["TOP"] = Color.FromRgb(226, 75, 74),
            ["JUNGLE"] = Color.FromRgb(93, 202, 165),
            ["MID"] = Color.FromRgb(239, 159, 39),
            ["ADC"] = Color.FromRgb(127, 119, 221),
            ["SUPPORT"] = Color.FromRgb(58, 138, 201)
        };

        /// <summary>
        /// The IVolatileEdit contract is answered with true in every state, so this editor always
        /// reports unsaved work.
        /// </summary>
        public bool HasUnsavedWork => true;
        /// <summary>
        /// Cleared only at the end of the dispatcher block in InitAsync, after the name, mode and
        /// slots have been filled.
        /// </summary>
        private bool _loading = true; // suspend les écouteurs le temps du chargement

        /// <summary>
        /// Owning tab, used to return to the list view from Back and after a save.
        /// </summary>
        private readonly MatchUpTab _parent;
        /// <summary>
        /// The match-up being edited. Card, mode and analysis edits all mutate this instance
        /// directly, and Save_Click hands this same object to MatchUpService.
        /// </summary>
        private MatchUp _currentMatchUp;
        /// <summary>
        /// Set while the build combo's own handler changes SelectedIndex in code. The nested
        /// SelectionChanged that this fires then returns at once instead of reopening the
        /// temp-build dialog or resetting the build.
        /// </summary>
        private bool _suppressBuildBoxEvent;
        /// <summary>
        /// These analysis controls are recreated by every AddQuickAnalysisSection call. They stay
        /// null until both sides have been fully filled once, which is why RunAnalysis and
        /// SetAnalysisButtonsEnabled check them.
        /// </summary>
        private TextBlock? _analysisTarget;
        private TextBlock? _quotaLabel;
        private TextBlock? _truncatedWarning;
        private Button? _quickBtn;
        private Button? _advancedBtn;
        /// <summary>
        /// Last known quota, kept across result rebuilds so a rebuild can render it without another
        /// fetch. It is replaced by a fetch, or by an analysis result that reports a positive
        /// limit.
        /// </summary>
        private MatchUpAnalysisResult? _quota;
        /// <summary>
        /// True while an analysis request is awaited. It blocks a second request and stops
        /// RenderQuota from re-enabling the buttons mid-request.
        /// </summary>
        private bool _analysisRunning;
        /// <summary>
        /// A null matchUp starts a fresh MatchUp. InitAsync is started without being awaited, so
        /// the constructor returns before champion data has loaded and the view fills in later.
        /// </summary>
        public MatchUpEditorView(MatchUpTab parent, MatchUp? matchUp = null)
        {
            InitializeComponent();
            _parent = parent;
            _currentMatchUp = matchUp ?? new MatchUp();
            InitAsync();
        }

        /// <summary>
        /// Champion data loads first because the slot cards and the picker read from
        /// ChampionService. The UI work is then run through the Dispatcher, whichever thread the
        /// await resumed on.
        /// </summary>
        private async Task InitAsync()
        {
            await ChampionService.LoadAsync();
            Dispatcher.Invoke(() =>
            {
                NameBox.Text = _currentMatchUp.Name;
                // Setting the index here fires ModeBox_SelectionChanged, which returns early
                // because _loading is still true; otherwise a mode change there would clear the
                // loaded champions.
                ModeBox.SelectedIndex = IndexForMode(_currentMatchUp.Mode);
                RebuildChampionSlots();
                // RefreshResults repeats this check and also requires every slot to be named, so a
                // partly filled match-up opens with an empty results panel.
                if (_currentMatchUp.Allies.Count > 0 && _currentMatchUp.Enemies.Count > 0)
                {
                    RefreshResults();
                }
                _loading = false; // charge : on ré-active les écouteurs après tout affichage initial
            });
        }

        /// <summary>
        /// Resizes both lists to the mode's slot counts, padding with empty champions or dropping
        /// entries from the end, then redraws every card. For example, a 5v5 match-up holding three
        /// allies gets two empty allies appended. Card handlers capture the slot index, so any
        /// change to the lists must be followed by a rebuild.
        /// </summary>
        private void RebuildChampionSlots()
        {
            var (ally, enemy) = GetSlotCounts();
            AlliesPanel.Children.Clear();
            EnemiesPanel.Children.Clear();

            while (_currentMatchUp.Allies.Count < ally) _currentMatchUp.Allies.Add(new MatchUpChampion());
            while (_currentMatchUp.Allies.Count > ally) _currentMatchUp.Allies.RemoveAt(_currentMatchUp.Allies.Count - 1);

            while (_currentMatchUp.Enemies.Count < enemy) _currentMatchUp.Enemies.Add(new MatchUpChampion());
            while (_currentMatchUp.Enemies.Count > enemy) _currentMatchUp.Enemies.RemoveAt(_currentMatchUp.Enemies.Count - 1);

            for (int i = 0; i < ally; i++)
            {
                // Copied per iteration so each card's closures keep their own slot index rather
                // than the loop's final value.
                var idx = i;
                AlliesPanel.Children.Add(BuildChampionSlot(_currentMatchUp.Allies[idx], idx, true));
            }
            for (int i = 0; i < enemy; i++)
            {
                var idx = i;
                EnemiesPanel.Children.Add(BuildChampionSlot(_currentMatchUp.Enemies[idx], idx, false));
            }
        }

        /// <summary>
        /// Builds one clickable card. A named champion gets an icon, name, level picker, role
        /// toggles, build picker and change button, while an empty slot gets a plus sign and opens
        /// the picker on click. The index and side are captured so handlers can find the slot in
        /// _currentMatchUp even after the entry there has been replaced.
        /// </summary>
        private Border BuildChampionSlot(MatchUpChampion champ, int index, bool isAlly)
        {
            var border = new Border
            {
                Width = 150,
                Margin = new Thickness(0, 0, 8, 0),
                Background = new SolidColorBrush(Color.FromArgb(60, 30, 30, 60)),
                BorderBrush = new SolidColorBrush(isAlly ? Color.FromArgb(80, 76, 175, 80) : Color.FromArgb(80, 229, 57, 53)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(8),
                Cursor = Cursors.Hand
            };

            var panel = new StackPanel();

            if (!string.IsNullOrEmpty(champ.Name))
            {
                // Icone
                var icon = new Image { Width = 56, Height = 56, Margin = new Thickness(0, 0, 0, 4) };
                // Any failure while building the icon, such as an IconUrl that is not an absolute
                // URI, leaves the image empty instead of breaking the card.
                try
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(champ.IconUrl);
                    // Decoding at the display width keeps the memory used by each icon small.
                    bitmap.DecodePixelWidth = 56;
                    bitmap.EndInit();
                    icon.Source = bitmap;
                }
                catch { }
                panel.Children.Add(icon);

                // Nom
                panel.Children.Add(new TextBlock
                {
                    Text = champ.Name,
                    Foreground = Brushes.White,
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 6)
                });

                // Level selector
                var levelRow = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 6)
                };
                levelRow.Children.Add(new TextBlock
                {
                    Text = I18n.Loc.I.T.Analysis.Editor.LevelLabel,
                    Foreground = new SolidColorBrush(Color.FromRgb(160, 160, 180)),
                    FontSize = 10,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 4, 0)
                });
                var comboLevel = new ComboBox
                {
                    Width = 50,
                    Background = new SolidColorBrush(Color.FromArgb(80, 40, 40, 80)),
                    Foreground = Brushes.White,
                    BorderBrush = new SolidColorBrush(Color.FromArgb(80, 100, 100, 180)),
                    FontSize = 10
                };
                // Level choices run from 1 to the role's maximum, so the combo index is always the
                // level minus one.
                var maxLevel = MatchUpRoles.MaxLevelForRole(champ.Role);
                for (int l = 1; l <= maxLevel; l++)
                    comboLevel.Items.Add(new ComboBoxItem { Content = l.ToString(), Foreground = Brushes.White });
                // Set before the handler below is attached, so the initial selection does not
                // trigger a refresh.
                comboLevel.SelectedIndex = champ.Level - 1;
                comboLevel.SelectionChanged += (_, _) =>
                {
                    // A cleared selection gives -1 and is ignored rather than storing level 0.
                    if (comboLevel.SelectedIndex < 0) return;
                    champ.Level = comboLevel.SelectedIndex + 1;
                    // AllChampionsSelected is true for an empty side; RefreshResults' own count
                    // check is what stops a rebuild then.
                    if (AllChampionsSelected()) RefreshResults();
                };
                levelRow.Children.Add(comboLevel);
                // Only the top role gets the cap marker shown after the combo.
                if (MatchUpRoles.Normalize(champ.Role) == "TOP")
                {
                    levelRow.Children.Add(new TextBlock
                    {
                        Text = "/" + maxLevel,
                        Foreground = new SolidColorBrush(Color.FromRgb(226, 75, 74)),
                        FontSize = 9,
                        FontWeight = FontWeights.Bold,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(3, 0, 0, 0),
                        ToolTip = I18n.Loc.I.T.Analysis.Editor.LevelCapTop
                    });
                }
                panel.Children.Add(levelRow);
                panel.Children.Add(BuildRoleRow(champ));

                // Selection build
                var buildLabel = new TextBlock
                {
                    Text = I18n.Loc.I.T.Analysis.Editor.BuildLabel,
                    Foreground = new SolidColorBrush(Color.FromRgb(160, 160, 180)),
                    FontSize = 10,
                    Margin = new Thickness(0, 0, 0, 2)
                };
                panel.Children.Add(buildLabel);

                var comboBuild = new ComboBox
                {
                    Background = new SolidColorBrush(Color.FromArgb(80, 40, 40, 80)),
                    Foreground = Brushes.White,
                    BorderBrush = new SolidColorBrush(Color.FromArgb(80, 100, 100, 180)),
                    FontSize = 10,
                    Margin = new Thickness(0, 0, 0, 4)
                };

                // Entries at fixed positions: index 0 is no build and index 1 opens the
                // temporary-build editor. Saved builds for this champion follow from index 2,
                // which is why the search below starts at 2.
                comboBuild.Items.Add(new ComboBoxItem { Content = I18n.Loc.I.T.Analysis.Editor.NoBuild, Tag = "none", Foreground = Brushes.White });
                comboBuild.Items.Add(new ComboBoxItem { Content = I18n.Loc.I.T.Analysis.Editor.TempBuildNew, Tag = "new", Foreground = new SolidColorBrush(Color.FromRgb(124, 131, 253)) });

                // Saved builds are matched to the champion by name, ignoring case.
                foreach (var b in ItemBuildService.Builds.Where(b => b.Champion.Equals(champ.Name, System.StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    comboBuild.Items.Add(new ComboBoxItem { Content = b.Name, Tag = b.Id, Foreground = Brushes.White });
                }

                // A temporary build takes precedence over BuildId when choosing the initial entry,
                // matching GetItemStat, which also prefers TempBuild.
                if (champ.TempBuild != null)
                {
                    comboBuild.Items.Add(new ComboBoxItem { Content = I18n.Loc.I.T.Analysis.Editor.TempBuildSet, Tag = "temp", Foreground = new SolidColorBrush(Color.FromRgb(249, 168, 37)) });
                    comboBuild.SelectedIndex = comboBuild.Items.Count - 1;
                }
                else if (champ.BuildId != null)
                {
                    // Trouver l'index de la build
                    for (int i = 2; i < comboBuild.Items.Count; i++)
                    {
                        // Saved-build entries carry the build Guid in Tag. If the stored BuildId
                        // matches no listed build, nothing is selected and SelectedIndex stays -1.
                        if (comboBuild.Items[i] is ComboBoxItem item && item.Tag is Guid tg && tg == champ.BuildId)
                        {
                            comboBuild.SelectedIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    comboBuild.SelectedIndex = 0; // None
                }

                // Captured per card, so choosing the temp entry again after picking another build
                // restores the last validated temporary build.
                ItemBuild? savedTempBuild = champ.TempBuild; // annulation garde le set perso precedent

                // SelectedIndex changes made inside this handler re-enter it. The suppress flag,
                // or the branch the re-entry takes, keeps that second pass harmless.
                comboBuild.SelectionChanged += (s, e) =>
                {
                    if (_suppressBuildBoxEvent) return;
                    if (comboBuild.SelectedItem is not ComboBoxItem selectedItem) return;

                    // Restore the previous selection on cancel
                    var prevIndex = e.RemovedItems.Count > 0 ? comboBuild.Items.IndexOf(e.RemovedItems[0]) : 0;
                    if (prevIndex < 0) prevIndex = 0;

                    // The champion is looked up again by side and index rather than taken from the
                    // captured champ, so edits go to the object currently stored in that slot.
                    var c = isAlly ? _currentMatchUp.Allies[index] : _currentMatchUp.Enemies[index];

                    if (selectedItem.Tag?.ToString() == "new")
                    {
                        // Opens a modal editor seeded with an empty build named for this champion;
                        // ShowDialog blocks until the window closes.
                        var win = new TempBuildEditorWindow(new Models.ItemBuild { Name = I18n.Loc.I.T.Analysis.Editor.TempBuildName, Champion = c.Name }, Window.GetWindow(this));
                        win.ShowDialog();
                        if (win.Validated)
                        {
                            // A validated temporary build replaces any saved build choice, because
                            // the two are kept exclusive on the champion.
                            c.TempBuild = win.ResultBuild;
                            savedTempBuild = win.ResultBuild;
                            c.BuildId = null;
                            // The selection change below would re-enter this handler. The flag
                            // makes that call return at once, and the finally block clears it even
                            // if adding the entry throws.
                            _suppressBuildBoxEvent = true;
                            try
                            {
                                // Select the "temp" entry, adding it if missing
                                bool hasTemp = false;
                                for (int i = 0; i < comboBuild.Items.Count; i++)
                                {
                                    if (comboBuild.Items[i] is ComboBoxItem it && it.Tag?.ToString() == "temp")
                                    {
                                        hasTemp = true;
                                        comboBuild.SelectedIndex = i;
                                        break;
                                    }
                                }
                                if (!hasTemp)
                                {
                                    comboBuild.Items.Add(new ComboBoxItem { Content = I18n.Loc.I.T.Analysis.Editor.TempBuildSet, Tag = "temp", Foreground = new SolidColorBrush(Color.FromRgb(249, 168, 37)) });
                                    comboBuild.SelectedIndex = comboBuild.Items.Count - 1;
                                }
                            }
                            finally
                            {
                                _suppressBuildBoxEvent = false;
                            }
                            if (AllChampionsSelected()) RefreshResults();
                        }
                        else
                        {
                            // Restoring the previous entry re-enters this handler, which reapplies
                            // that entry's build choice to the champion.
                            comboBuild.SelectedIndex = prevIndex;
                        }
                    }
                    else if (selectedItem.Tag?.ToString() == "temp")
                    {
                        // Reselection explicite de "Build temporaire" -> restaurer le set perso sauvegarde
                        c.TempBuild = savedTempBuild;
                        // BuildId is cleared so the restored temporary build is the only item
                        // source.
                        c.BuildId = null;
                        if (AllChampionsSelected()) RefreshResults();
                    }
                    else if (selectedItem.Tag is Guid id)
                    {
                        // Picking a saved build drops the temporary build from the champion, but
                        // savedTempBuild still holds it for a later reselection of the temp entry.
                        c.BuildId = id;
                        c.TempBuild = null;
                        if (AllChampionsSelected()) RefreshResults();
                    }
                    else
                    {
                        // The no-build entry, or any tag not matched above, clears both sources,
                        // so the champion's item stats count as zero.
                        c.BuildId = null;
                        c.TempBuild = null;
                        if (AllChampionsSelected()) RefreshResults();
                    }
                };

                panel.Children.Add(comboBuild);

                // Bouton changer
                var changeBtn = new Button
                {
                    Content = I18n.Loc.I.T.Analysis.Editor.ChangeChampion,
                    Background = Brushes.Transparent,
                    Foreground = new SolidColorBrush(Color.FromRgb(124, 131, 253)),
                    BorderThickness = new Thickness(0),
                    FontSize = 10,
                    Padding = new Thickness(0),
                    Cursor = Cursors.Hand
                };
                // The chosen champion replaces this entry with a new object, so level, role and
                // build return to MatchUpChampion's defaults.
                changeBtn.Click += (s, e) => OpenChampionPicker(index, isAlly);
                panel.Children.Add(changeBtn);
            }
            else
            {
                panel.Children.Add(new TextBlock
                {
                    Text = "+",
                    Foreground = new SolidColorBrush(Color.FromRgb(100, 100, 130)),
                    FontSize = 32,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 16, 0, 8)
                });
                panel.Children.Add(new TextBlock
                {
                    Text = isAlly ? I18n.Loc.I.T.Analysis.Editor.AddAlly : I18n.Loc.I.T.Analysis.Editor.AddEnemy,
                    Foreground = new SolidColorBrush(Color.FromRgb(120, 120, 140)),
                    FontSize = 11,
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                });
                // On an empty slot, the whole card is the click target.
                border.MouseLeftButtonDown += (s, e) => OpenChampionPicker(index, isAlly);
            }

            border.Child = panel;
            return border;
        }

        /// Poste riot (Haut/Jungle/.../Support) sous le level, toggle, bouton colore par role.
        private UIElement BuildRoleRow(MatchUpChampion champ)
        {
            // Draws one toggle per role in MatchUpRoles.All, filling the one that matches the
            // champion's normalized role with its color. Any role that is not a key of _roleColors
            // would throw at the dictionary lookup.
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 6)
            };
            var current = MatchUpRoles.Normalize(champ.Role);
            foreach (var role in MatchUpRoles.All)
            {
                // Fixed when the row is built. Clicking the lit button clears the role and
                // clicking any other assigns it, which stays correct because the row is rebuilt
                // after each click.
                var on = current == role;
                var color = new SolidColorBrush(_roleColors[role]);
                var btn = new Button
                {
                    Content = MatchUpRoles.ShortLabel(role),
                    Width = 25,
                    Height = 16,
                    FontSize = 8,
                    FontWeight = FontWeights.Bold,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 1, 0),
                    Cursor = Cursors.Hand,
                    Background = on ? color : Brushes.Transparent,
                    Foreground = on ? Brushes.White : new SolidColorBrush(Color.FromRgb(140, 140, 160)),
                    BorderBrush = on ? color : new SolidColorBrush(Color.FromArgb(80, 100, 100, 180)),
                    BorderThickness = new Thickness(1),
                    ToolTip = string.Format(on ? I18n.Loc.I.T.Analysis.Editor.RoleRemove : I18n.Loc.I.T.Analysis.Editor.RoleAssign, role)
                };
                btn.Click += (s, e) =>
                {
                    champ.Role = on ? null : role;
                    // A role change can lower the level cap, so the level is clamped to the new
                    // role before the rebuild. The rebuild also redraws this row with the new
                    // highlight and the level list.
                    champ.Level = MatchUpRoles.ClampLevel(champ.Level, champ.Role);
                    RebuildChampionSlots();
                    if (AllChampionsSelected()) RefreshResults();
                };
                row.Children.Add(btn);
            }
            return row;
        }

        /// <summary>
        /// Builds a modal picker window in code: a search box above a scrolling grid of champion
        /// cards. Clicking a card writes a new champion into the given slot, closes the window and
        /// rebuilds the slots, and ShowDialog blocks until then.
        /// </summary>
        private void OpenChampionPicker(int index, bool isAlly)
        {
            var picker = new Window
            {
                Title = isAlly ? I18n.Loc.I.T.Analysis.Editor.PickAlly : I18n.Loc.I.T.Analysis.Editor.PickEnemy,
                Width = 600, Height = 500,
                Background = new SolidColorBrush(Color.FromRgb(17, 17, 17)),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Window.GetWindow(this)
            };

            // The native window handle exists only once the source is initialized, so the
            // attributes are set in this event rather than before ShowDialog.
            picker.SourceInitialized += (s, e) =>
            {
                // Title bar et bordure dans la teinte sombre de l'app, sinon la
                // fenêtre garde la couleur de l'accent Windows.
                var hwnd = new WindowInteropHelper(picker).Handle;
                int captionColor = 0x1A1A1A;
                DwmSetWindowAttribute(hwnd, DWMWA_CAPTION_COLOR, ref captionColor, sizeof(int));
                int borderColor = 0x1A1A1A;
                DwmSetWindowAttribute(hwnd, DWMWA_BORDER_COLOR, ref borderColor, sizeof(int));
            };

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // The hint is stored as real text in the box. Focus clears it, and the filter treats a
            // query equal to the hint as empty.
            var placeholder = I18n.Loc.I.T.Analysis.Editor.SearchChampion;
            var searchBox = new TextBox
            {
                Foreground = new SolidColorBrush(Colors.White),
                Padding = new Thickness(8, 6, 8, 6),
                Margin = new Thickness(8),
                Text = placeholder,
                Style = (Style)FindResource(typeof(TextBox))
            };

            var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            var wrap = new WrapPanel { Margin = new Thickness(8) };
            scroll.Content = wrap;

            // Clears the grid and refills it with ChampionService.Search results for the query. It
            // runs once with an empty query before the dialog opens and again on every text
            // change.
            void ShowChampions(string query)
            {
                wrap.Children.Clear();
                foreach (var champ in ChampionService.Search(query))
                {
                    var capturedChamp = champ;
                    var card = new StackPanel { Width = 70, Margin = new Thickness(4), Cursor = Cursors.Hand };
                    var img = new Image { Width = 52, Height = 52 };
                    try
                    {
                        var bmp = new BitmapImage();
                        bmp.BeginInit();
                        bmp.UriSource = new Uri(champ.IconUrl);
                        bmp.DecodePixelWidth = 52;
                        bmp.EndInit();
                        img.Source = bmp;
                    }
                    catch { }
                    card.Children.Add(img);
                    card.Children.Add(new TextBlock
                    {
                        Text = champ.Name,
                        Foreground = Brushes.White,
                        FontSize = 9,
                        TextAlignment = TextAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        TextTrimming = TextTrimming.CharacterEllipsis
                    });
                    card.MouseLeftButtonDown += (s, e) =>
                    {
                        // On étend la liste si besoin pour que ce slot existe.
                        var newChamp = new MatchUpChampion
                        {
                            Name = capturedChamp.Name,
                            IconUrl = capturedChamp.IconUrl,
                            BaseStats = capturedChamp.Stats
                        };
                        // Lists shorter than the index are padded with empty champions, so the
                        // assignment at that index stays in range.
                        if (isAlly)
                        {
                            while (_currentMatchUp.Allies.Count <= index) _currentMatchUp.Allies.Add(new MatchUpChampion());
                            _currentMatchUp.Allies[index] = newChamp;
                        }
                        else
                        {
                            while (_currentMatchUp.Enemies.Count <= index) _currentMatchUp.Enemies.Add(new MatchUpChampion());
                            _currentMatchUp.Enemies[index] = newChamp;
                        }
                        // Closing ends the ShowDialog call in OpenChampionPicker. The rebuild then
                        // redraws every card, including the one that opened the picker.
                        picker.Close();
                        RebuildChampionSlots();
                        // Same condition as RefreshResults' own guard: both sides are non-empty
                        // and every slot is named.
                        if (_currentMatchUp.Allies.Count > 0 && _currentMatchUp.Enemies.Count > 0 &&
                            _currentMatchUp.Allies.All(a => !string.IsNullOrEmpty(a.Name)) &&
                            _currentMatchUp.Enemies.All(en => !string.IsNullOrEmpty(en.Name)))
                        {
                            RefreshResults();
                        }
                    };
                    wrap.Children.Add(card);
                }
            }

            searchBox.GotFocus += (s, e) => { if (searchBox.Text == placeholder) searchBox.Text = ""; };
            searchBox.TextChanged += (s, e) =>
            {
                string query = searchBox.Text == placeholder ? "" : searchBox.Text;
                ShowChampions(query);
            };

            Grid.SetRow(searchBox, 0);
            Grid.SetRow(scroll, 1);
            grid.Children.Add(searchBox);
            grid.Children.Add(scroll);
            picker.Content = grid;

            // Fills the grid before the modal loop starts, since ShowDialog doesn't return until a
            // pick or close.
            ShowChampions("");
            picker.ShowDialog();
        }

        /// <summary>
        /// Rebuilds the results panel from scratch: stat bars and table, a separator, then the
        /// analysis section. It clears first, so when a side has no entries or any slot is unnamed,
        /// the panel is left empty.
        /// </summary>
        private void RefreshResults()
        {
            ResultsPanel.Children.Clear();

            if (_currentMatchUp.Allies.Count == 0 || _currentMatchUp.Enemies.Count == 0) return;
            if (_currentMatchUp.Allies.Any(a => string.IsNullOrEmpty(a.Name))) return;
            if (_currentMatchUp.Enemies.Any(e => string.IsNullOrEmpty(e.Name))) return;

            AddStatsComparison();

            ResultsPanel.Children.Add(new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Color.FromArgb(60, 255, 255, 255)),
                Margin = new Thickness(0, 12, 0, 12)
            });
            AddQuickAnalysisSection();
        }

        /// <summary>
        /// For each base stat, sums the value over all champions on a side, adds the item mod
        /// mapped to that stat, and draws a bar. Item-only stats then get bars and rows in a
        /// numeric table, skipping stats that are zero on both sides.
        /// </summary>
        private void AddStatsComparison()
        {
            // Order of the base stat bars. attackrange has no entry in statItemKeys, so its total
            // comes from base stats alone.
            var baseStatsOrder = new[] { "hp", "hpregen", "mp", "mpregen", "armor", "spellblock", "attackdamage", "attackspeed", "attackrange", "movespeed", "crit" };
            // Leaf mods (flat / percent) produced by item effects.
            var statItemKeys = new Dictionary<string, string>
            {
                ["hp"] = "FlatHPPoolMod",
                ["hpregen"] = "FlatHPRegenMod",
                ["mp"] = "FlatMPPoolMod",
                ["mpregen"] = "FlatMPRegenMod",
                ["armor"] = "FlatArmorMod",
                ["spellblock"] = "FlatSpellBlockMod",
                ["attackdamage"] = "FlatPhysicalDamageMod",
                ["attackspeed"] = "PercentAttackSpeedMod",
                ["movespeed"] = "FlatMovementSpeedMod",
                ["crit"] = "FlatCritChanceMod"
            };
            var itemStatsOrder = new[] {
                "FlatMagicDamageMod",
                "FlatArmorPenetrationMod",
                "PercentArmorPenetrationMod",
                "FlatMagicPenetrationMod",
                "PercentMagicPenetrationMod",
                "PercentCooldownMod",
                "PercentLifeStealMod",
                "OmniVamp",
                "Tenacity",
                "PercentHealingMod"
            };

            ResultsPanel.Children.Add(new TextBlock
            {
                Text = I18n.Loc.I.T.Analysis.Editor.StatsComparison,
                Foreground = new SolidColorBrush(Color.FromRgb(124, 131, 253)),
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 10)
            });

            // Base stats (all modes)
            foreach (var key in baseStatsOrder)
            {
                var label = I18n.GameStats.BaseStatLabel(key);
                // Stats without a localized label are skipped entirely.
                if (label == null) continue;
                // For example, a champion with hp 600 and hpperlevel 100 at level 6, whose build
                // has one item giving 400 FlatHPPoolMod, adds 600 + 100*5 + 400 = 1500 to its
                // side.
                double allyTotal = _currentMatchUp.Allies.Sum(a =>
                    GetStatAtLevel(a, key) +
                    (statItemKeys.TryGetValue(key, out var ik) ? GetItemStat(a, ik) : 0));
                double enemyTotal = _currentMatchUp.Enemies.Sum(e =>
                    GetStatAtLevel(e, key) +
                    (statItemKeys.TryGetValue(key, out var ik) ? GetItemStat(e, ik) : 0));
                AddStatBar(ResultsPanel, label, allyTotal, enemyTotal);
            }

            // Numeric comparison table
            ResultsPanel.Children.Add(new TextBlock
            {
                Text = I18n.Loc.I.T.Analysis.Editor.ComparisonTable,
                Foreground = new SolidColorBrush(Color.FromRgb(124, 131, 253)),
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 12, 0, 8)
            });

            // Tableau comparatif numerique pour les stats d'objets
            var comparisonPanel = new StackPanel { Margin = new Thickness(0, 0, 0, 4) };
            // Header row with champion names
            var comparisonTable = new Grid { Margin = new Thickness(0, 0, 0, 8) };
            // Three columns: ally values, the stat label in a fixed 160-wide middle column, and
            // enemy values. The header takes row 0.
            comparisonTable.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            comparisonTable.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
            comparisonTable.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            int compRow = 0;
            comparisonTable.RowDefinitions.Add(new RowDefinition());
            // Headers join the side's champion names with a plus sign, so a 2v2 header reads like
            // 'A + B'.
            var allyNames = string.Join(" + ", _currentMatchUp.Allies.Select(a => a.Name));
            var enemyNames = string.Join(" + ", _currentMatchUp.Enemies.Select(e => e.Name));
            var allyHeader = new TextBlock { Text = allyNames, Foreground = new SolidColorBrush(Color.FromRgb(76, 175, 80)), FontWeight = FontWeights.Bold, FontSize = 12, TextAlignment = TextAlignment.Center };
            var statHeader = new TextBlock { Text = I18n.Loc.I.T.Analysis.Editor.StatColumn, Foreground = new SolidColorBrush(Color.FromRgb(180, 180, 200)), FontWeight = FontWeights.Bold, FontSize = 12, TextAlignment = TextAlignment.Center };
            var enemyHeader = new TextBlock { Text = enemyNames, Foreground = new SolidColorBrush(Color.FromRgb(229, 57, 53)), FontWeight = FontWeights.Bold, FontSize = 12, TextAlignment = TextAlignment.Center };
            Grid.SetColumn(allyHeader, 0); Grid.SetRow(allyHeader, 0);
            Grid.SetColumn(statHeader, 1); Grid.SetRow(statHeader, 0);
            Grid.SetColumn(enemyHeader, 2); Grid.SetRow(enemyHeader, 0);
            comparisonTable.Children.Add(allyHeader);
            comparisonTable.Children.Add(statHeader);
            comparisonTable.Children.Add(enemyHeader);
            compRow++;

            // Item stats
            foreach (var itemKey in itemStatsOrder)
            {
                var label = I18n.GameStats.ItemModLabel(itemKey);
                if (label == null) continue;
                double allyVal = _currentMatchUp.Allies.Sum(a => GetItemStat(a, itemKey));
                double enemyVal = _currentMatchUp.Enemies.Sum(e => GetItemStat(e, itemKey));
                // Stats that are zero on both sides are left out, so the table can end up with
                // only its header row.
                if (allyVal == 0 && enemyVal == 0) continue;
                comparisonTable.RowDefinitions.Add(new RowDefinition());
                // The banding uses compRow, which counts only rows actually added, so skipped
                // stats don't break the alternation.
                var rowBg = compRow % 2 == 0 ? Color.FromArgb(30, 255, 255, 255) : Color.FromArgb(0, 0, 0, 0);
                var rowPanel = new Border { Background = new SolidColorBrush(rowBg), Margin = new Thickness(0, 1, 0, 1) };
                // A background border spanning all three columns is added before the texts, so it
                // draws behind them.
                Grid.SetColumnSpan(rowPanel, 3);
                Grid.SetRow(rowPanel, compRow);
                comparisonTable.Children.Add(rowPanel);
                // The higher value is green on each side; on a tie both sides are green.
                var allyColor = allyVal >= enemyVal ? Color.FromRgb(76, 175, 80) : Color.FromRgb(229, 57, 53);
                var enemyColor = enemyVal >= allyVal ? Color.FromRgb(76, 175, 80) : Color.FromRgb(229, 57, 53);
                var allyText = new TextBlock { Text = string.Format(I18n.Loc.I.Culture, "{0:F1}", allyVal), Foreground = new SolidColorBrush(allyColor), FontSize = 12, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center, Padding = new Thickness(4, 3, 4, 3) };
                var statText = new TextBlock { Text = label, Foreground = new SolidColorBrush(Color.FromRgb(160, 160, 180)), FontSize = 12, TextAlignment = TextAlignment.Center, Padding = new Thickness(4, 3, 4, 3) };
                var enemyText = new TextBlock { Text = string.Format(I18n.Loc.I.Culture, "{0:F1}", enemyVal), Foreground = new SolidColorBrush(enemyColor), FontSize = 12, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center, Padding = new Thickness(4, 3, 4, 3) };
                var pctItems = PercentItemStats.Contains(itemKey);
                // Percent mods are scaled to whole percents for the bars only. The table keeps the
                // raw value with one decimal, so it shows 0.3 where the bar reads 25 for a value
                // of 0.25.
                double barAlly = pctItems ? allyVal * 100.0 : allyVal;
                double barEnemy = pctItems ? enemyVal * 100.0 : enemyVal;
                // Bars go into comparisonPanel, which is added to ResultsPanel before the table,
                // so item bars appear above the numeric table.
                AddStatBar(comparisonPanel, label, barAlly, barEnemy);
                Grid.SetColumn(allyText, 0);  Grid.SetRow(allyText, compRow);
                Grid.SetColumn(statText, 1);  Grid.SetRow(statText, compRow);
                Grid.SetColumn(enemyText, 2); Grid.SetRow(enemyText, compRow);
                comparisonTable.Children.Add(allyText);
                comparisonTable.Children.Add(statText);
                comparisonTable.Children.Add(enemyText);
                compRow++;
            }

            ResultsPanel.Children.Add(comparisonPanel);
            ResultsPanel.Children.Add(comparisonTable);
        }

        /// <summary>
        /// Draws a label and a split bar. The ally bar grows right-aligned toward the middle column
        /// and the enemy bar left-aligned away from it, each sized by its share of the sum, with
        /// both values printed rounded to whole numbers.
        /// </summary>
        private static void AddStatBar(Panel target, string label, double allyVal, double enemyVal)
        {
            var row = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };

            row.Children.Add(new TextBlock
            {
                Text = label,
                Foreground = new SolidColorBrush(Color.FromRgb(160, 160, 180)),
                FontSize = 11,
                Margin = new Thickness(0, 0, 0, 2)
            });

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            double total = allyVal + enemyVal;
            // When the sum is 0 or less, both shares fall back to one half, so two zero values
            // draw equal half bars. With 30 vs 10, the shares are 0.75 and 0.25.
            double allyRatio = total > 0 ? allyVal / total : 0.5;
            double enemyRatio = total > 0 ? enemyVal / total : 0.5;

            // Barre alliée (alignée à droite)
            var allyBarBg = new Border
            {
                Height = 14,
                CornerRadius = new CornerRadius(3, 0, 0, 3),
                Background = new SolidColorBrush(Color.FromRgb(76, 175, 80)),
                HorizontalAlignment = HorizontalAlignment.Right,
                Width = double.NaN // sera mis a jour
            };

            var allyBarContainer = new Grid();
            allyBarContainer.Children.Add(allyBarBg);

            var valuesPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(6, 0, 6, 0) };
            valuesPanel.Children.Add(new TextBlock { Text = string.Format(I18n.Loc.I.Culture, "{0:F0}", allyVal), Foreground = new SolidColorBrush(Color.FromRgb(76, 175, 80)), FontSize = 11, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 4, 0) });
            valuesPanel.Children.Add(new TextBlock { Text = I18n.Loc.I.T.Analysis.Editor.VersusShort, Foreground = new SolidColorBrush(Color.FromRgb(120, 120, 140)), FontSize = 10 });
            valuesPanel.Children.Add(new TextBlock { Text = string.Format(I18n.Loc.I.Culture, "{0:F0}", enemyVal), Foreground = new SolidColorBrush(Color.FromRgb(229, 57, 53)), FontSize = 11, FontWeight = FontWeights.Bold, Margin = new Thickness(4, 0, 0, 0) });

            // Barre ennemie (alignée à gauche)
            var enemyBarBg = new Border
            {
                Height = 14,
                CornerRadius = new CornerRadius(0, 3, 3, 0),
                Background = new SolidColorBrush(Color.FromRgb(229, 57, 53)),
                HorizontalAlignment = HorizontalAlignment.Left,
                Width = double.NaN
            };

            var enemyBarContainer = new Grid();
            enemyBarContainer.Children.Add(enemyBarBg);

            Grid.SetColumn(allyBarContainer, 0);
            Grid.SetColumn(valuesPanel, 1);
            Grid.SetColumn(enemyBarContainer, 2);

            grid.Children.Add(allyBarContainer);
            grid.Children.Add(valuesPanel);
            grid.Children.Add(enemyBarContainer);

            // Mise a jour des tailles apres render
            grid.Loaded += (s, e) =>
            {
                // A 300-wide column with shares 0.75 and 0.25 gives bars of 225 and 75.
                allyBarBg.Width = allyBarContainer.ActualWidth * allyRatio;
                enemyBarBg.Width = allyBarContainer.ActualWidth * enemyRatio; // les deux colonnes ont la meme largeur
            };

            row.Children.Add(grid);
            target.Children.Add(row);
        }

        /// <summary>
        /// Adds the analysis header with its quota label, the quick and detailed buttons, a
        /// truncation warning and the text box, storing them in fields for RunAnalysis and
        /// RenderQuota. A stored detailed analysis is shown in preference to the quick one, and a
        /// placeholder appears when both are blank. RefreshResults calls this on every edit, so
        /// these fields are replaced each time.
        /// </summary>
        private void AddQuickAnalysisSection()
        {
            var headerGrid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var header = new TextBlock
            {
                Text = I18n.Loc.I.T.Analysis.Ai.Title,
                Foreground = new SolidColorBrush(Color.FromRgb(124, 131, 253)),
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };

            _quotaLabel = new TextBlock
            {
                Text = "",
                Foreground = new SolidColorBrush(Color.FromRgb(120, 120, 140)),
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            };

            Grid.SetColumn(header, 0);
            Grid.SetColumn(_quotaLabel, 1);
            headerGrid.Children.Add(header);
            headerGrid.Children.Add(_quotaLabel);
            ResultsPanel.Children.Add(headerGrid);

            var btnRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 8)
            };

            _quickBtn = MakeAnalysisButton(I18n.Loc.I.T.Analysis.Ai.Quick);
            _advancedBtn = MakeAnalysisButton(I18n.Loc.I.T.Analysis.Ai.Detailed);
            // RunAnalysis returns at once if a request is already running, so repeated clicks,
            // including clicks on buttons from a later rebuild, don't start overlapping requests.
            _quickBtn.Click += async (s, e) => await RunAnalysis(false);
            _advancedBtn.Click += async (s, e) => await RunAnalysis(true);
            btnRow.Children.Add(_quickBtn);
            btnRow.Children.Add(_advancedBtn);
            ResultsPanel.Children.Add(btnRow);

            _truncatedWarning = new TextBlock
            {
                Text = I18n.Loc.I.T.Analysis.Ai.Truncated,
                Foreground = new SolidColorBrush(Color.FromRgb(249, 168, 37)),
                FontSize = 11,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 6),
                Visibility = Visibility.Collapsed
            };
            ResultsPanel.Children.Add(_truncatedWarning);

            var displayText = !string.IsNullOrWhiteSpace(_currentMatchUp.AdvancedAnalysis)
                ? _currentMatchUp.AdvancedAnalysis
                : _currentMatchUp.QuickAnalysis;

            _analysisTarget = new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(displayText) ? I18n.Loc.I.T.Analysis.Ai.Placeholder : displayText,
                Foreground = new SolidColorBrush(string.IsNullOrWhiteSpace(displayText) ? Color.FromRgb(120, 120, 140) : Color.FromRgb(220, 220, 230)),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap
            };

            var box = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 30, 30, 60)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(60, 100, 100, 180)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12),
                Child = _analysisTarget
            };
            ResultsPanel.Children.Add(box);

            // A cached quota is rendered immediately; otherwise it is fetched in the background
            // without awaiting. Until the fetch completes, _quota is null and the buttons count as
            // unlimited.
            if (_quota != null)
                RenderQuota();
            else
                _ = LoadQuotaAsync();
        }

        private Button MakeAnalysisButton(string text)
        {
            return new Button
            {
                Content = text,
                Foreground = Brushes.White,
                Background = new SolidColorBrush(Color.FromArgb(90, 124, 131, 253)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(120, 124, 131, 253)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(12, 5, 12, 5),
                Margin = new Thickness(0, 0, 8, 0),
                FontSize = 12,
                Cursor = Cursors.Hand
            };
        }

        /// <summary>
        /// Buttons are enabled only when asked and, with a positive limit, only when the quota can
        /// afford that kind of analysis. A null quota or a limit of 0 or less never disables them.
        /// </summary>
        private void SetAnalysisButtonsEnabled(bool enabled)
        {
            // Pas de plafond (Limit 0) -> jamais grisé par quota.
            bool unlimited = _quota == null || _quota.Limit <= 0;
            if (_quickBtn != null)
                _quickBtn.IsEnabled = enabled && (unlimited || _quota!.CanAfford(false));
            if (_advancedBtn != null)
                _advancedBtn.IsEnabled = enabled && (unlimited || _quota!.CanAfford(true));
        }
        /// <summary>
        /// A null result leaves the previous quota and label untouched. Dispatcher.Invoke runs
        /// RenderQuota on the UI thread, whichever thread the await resumed on.
        /// </summary>
        private async Task LoadQuotaAsync()
        {
            var q = await ClaudeService.GetQuotaAsync();
            if (q == null) return;
            _quota = q;
            Dispatcher.Invoke(RenderQuota);
        }
        /// <summary>
        /// Shows remaining and limit with the singular or plural format chosen by the remaining
        /// count, in red when not even a quick analysis can be afforded. Nothing is shown or
        /// changed when the limit is 0 or less.
        /// </summary>
        private void RenderQuota()
        {
            if (_quotaLabel == null || _quota == null || _quota.Limit <= 0) return;
            bool exhausted = !_quota.CanAfford(false);
            var ai = I18n.Loc.I.T.Analysis.Ai;
            _quotaLabel.Text = string.Format(
                I18n.Loc.I.Plural(_quota.Remaining, ai.QuotaCountOne, ai.QuotaCountOther),
                _quota.Remaining, _quota.Limit);
            _quotaLabel.Foreground = new SolidColorBrush(exhausted
                ? Color.FromRgb(229, 57, 53)
                : Color.FromRgb(120, 120, 140));
            // Ne pas écraser le grisage d'une analyse en cours (anti-entrelacement).
            if (!_analysisRunning)
                SetAnalysisButtonsEnabled(true);
        }
        /// <summary>
        /// Sends the match-up for a quick or detailed analysis, showing a running message and
        /// disabling both buttons until the reply. A successful reply is stored on the match-up in
        /// the field for its kind, along with the time. A failure shows its text in red and leaves
        /// stored analyses unchanged.
        /// </summary>
        private async Task RunAnalysis(bool advanced)
        {
            if (_analysisTarget == null) return;
            if (_analysisRunning) return;

            _analysisRunning = true;
            SetAnalysisButtonsEnabled(false);
            // _truncatedWarning is created in the same call as _analysisTarget, so the null check
            // above covers it too.
            _truncatedWarning!.Visibility = Visibility.Collapsed;
            _analysisTarget.Foreground = new SolidColorBrush(Color.FromRgb(160, 160, 180));
            _analysisTarget.Text = advanced ? I18n.Loc.I.T.Analysis.Ai.RunningDetailed : I18n.Loc.I.T.Analysis.Ai.RunningQuick;

            var result = await ClaudeService.AnalyzeMatchUpAsync(_currentMatchUp, advanced);

            _analysisTarget.Text = result.Text;
            _analysisTarget.Foreground = new SolidColorBrush(result.Success
                ? Color.FromRgb(220, 220, 230)
                : Color.FromRgb(229, 57, 53));

            if (result.Success)
            {
                if (advanced)
                    _currentMatchUp.AdvancedAnalysis = result.Text;
                else
                    _currentMatchUp.QuickAnalysis = result.Text;
                // DateTime.Now records the local time of the successful analysis.
                _currentMatchUp.LastAnalyzedAt = DateTime.Now;
                _truncatedWarning.Visibility = result.Truncated ? Visibility.Visible : Visibility.Collapsed;
            }

            // The reply has the same type as _quota, so a reply reporting a positive limit becomes
            // the new quota.
            if (result.Limit > 0)
                _quota = result;

            // The running flag is cleared before RenderQuota so that call can re-enable the
            // buttons. The explicit call afterwards covers the case where RenderQuota returned
            // early for a missing or non-positive limit.
            _analysisRunning = false;
            RenderQuota();
            SetAnalysisButtonsEnabled(true);
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            _parent.ShowList();
        }

        /// <summary>
        /// Writes only after loading, so filling NameBox in InitAsync doesn't count as an edit.
        /// </summary>
        private void NameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_loading) return;
            _currentMatchUp.Name = NameBox.Text;
        }

        /// <summary>
        /// The mode is read from the selected item's text, defaulting to 1v1. A real change clears
        /// both sides, rebuilds empty slots and empties the results, since slot counts differ
        /// between modes.
        /// </summary>
        private void ModeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_loading) return;
            var mode = (ModeBox.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content?.ToString() ?? "1v1";
            if (mode == _currentMatchUp.Mode) return; // same mode reselected: keep the champions
            _currentMatchUp.Mode = mode;
            _currentMatchUp.Allies.Clear();
            _currentMatchUp.Enemies.Clear();
            RebuildChampionSlots();
            ResultsPanel.Children.Clear();
        }

        /// <summary>
        /// Maps the stored mode to the ModeBox entry with the same text; unknown modes fall back to
        /// the first entry.
        /// </summary>
        private int IndexForMode(string mode)
        {
            return IndexOfMode(ModeBox.Items.Cast<System.Windows.Controls.ComboBoxItem>()
                .Select(i => i.Content?.ToString()).ToList(), mode);
        }

        /// <summary>
        /// Returns the first exact, case-sensitive match, or 0 when nothing matches.
        /// </summary>
        internal static int IndexOfMode(System.Collections.Generic.IReadOnlyList<string> labels, string mode)
        {
            for (int i = 0; i < labels.Count; i++)
                if (labels[i] == mode) return i;
            return 0;
        }

        /// <summary>
        /// Fills a one-on-one from the live game: the local player's champion as the single ally
        /// and the enemy in the matching lane as the single enemy. Any exception along the way is
        /// shown in a message box instead of propagating.
        /// </summary>
        private async void AutoDetect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await LiveGameService.RefreshCache(); // la partie en cours, pas celle d'une lecture précédente
                var enemies = await LiveGameService.GetEnemyPlayers();
                var localChamp = LiveGameService.GetLocalPlayerChampion();

                if (string.IsNullOrEmpty(localChamp) && enemies.Count == 0)
                {
                    MessageBox.Show(I18n.Loc.I.T.Analysis.Editor.NoGameDetected);
                    return;
                }

                // Joueur local
                var champ = ChampionService.GetByName(localChamp);
                if (champ != null)
                {
                    _currentMatchUp.Allies.Clear();
                    _currentMatchUp.Allies.Add(new MatchUpChampion
                    {
                        Name = champ.Name,
                        IconUrl = champ.IconUrl,
                        BaseStats = champ.Stats
                    });
                }

                // Adversaire de ligne
                if (enemies.Count > 0)
                {
                    // Enemies are cleared before the lookup, so an unknown opponent leaves the
                    // enemy side empty until RebuildChampionSlots pads it.
                    _currentMatchUp.Enemies.Clear();
                    // L'adversaire de ligne vient du poste du joueur.
                    var posIdx = LiveGameService.LaneOpponentIndex(
                        LiveGameService.GetLocalPlayerPosition(),
                        0,
                        enemies.Select(en => en.Position).ToList());
                    // The index comes from matching the local position against the enemies'
                    // positions, so the lane opponent is used rather than the first enemy listed.
                    var enemyChamp = ChampionService.GetByName(enemies[posIdx].ChampionName); // adversaire de ligne, pas le 1er
                    if (enemyChamp != null)
                    {
                        _currentMatchUp.Enemies.Add(new MatchUpChampion
                        {
                            Name = enemyChamp.Name,
                            IconUrl = enemyChamp.IconUrl,
                            BaseStats = enemyChamp.Stats
                        });
                    }
                }

                // The mode is not changed here, so the lists are fitted to it. In 2v2, the single
                // detected ally gets an empty second slot, which keeps RefreshResults from drawing
                // until that slot is filled.
                RebuildChampionSlots();
                if (_currentMatchUp.Allies.Count > 0 && _currentMatchUp.Enemies.Count > 0)
                    RefreshResults();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(I18n.Loc.I.T.Analysis.Editor.DetectError, ex.Message));
            }
        }

        /// <summary>
        /// A blank or whitespace name blocks saving. Otherwise the same match-up object is passed
        /// to MatchUpService.Update and the view returns to the list.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_currentMatchUp.Name))
            {
                MessageBox.Show(I18n.Loc.I.T.Analysis.Editor.NameRequired);
                return;
            }

            MatchUpService.Update(_currentMatchUp);
            MessageBox.Show(I18n.Loc.I.T.Analysis.Editor.Saved, I18n.Loc.I.T.Common.SuccessTitle);
            _parent.ShowList();
        }

        /// <summary>
        /// Unknown or empty mode strings get one slot per side, the same as 1v1.
        /// </summary>
        private (int ally, int enemy) GetSlotCounts()
        {
            return SlotCountsFor(_currentMatchUp.Mode);
        }

        /// Slot counts for a mode.
        internal static (int ally, int enemy) SlotCountsFor(string mode) => mode switch
        {
            "1v1" => (1, 1),
            "2v2" => (2, 2),
            "1v2" => (1, 2),
            "2v1" => (2, 1),
            "5v5" => (5, 5),
            _ => (1, 1)
        };

        /// <summary>
        /// All is true for an empty list, so a side with no entries counts as selected; callers
        /// that need both sides non-empty check Count separately.
        /// </summary>
        private bool AllChampionsSelected()
        {
            return _currentMatchUp.Allies.All(a => !string.IsNullOrEmpty(a.Name)) &&
                   _currentMatchUp.Enemies.All(e => !string.IsNullOrEmpty(e.Name));
        }

        /// <summary>
        /// A stat at a given level is its base value plus the '&lt;key&gt;perlevel' growth times
        /// (level - 1), with missing keys counting as 0. For example, armor 30 with armorperlevel 4
        /// at level 11 gives 30 + 4*10 = 70.
        /// </summary>
        private double GetStatAtLevel(MatchUpChampion champ, string statKey)
        {
            double baseVal = champ.BaseStats.TryGetValue(statKey, out var base_) ? base_ : 0;
            double growth, growthVal;
            growth = champ.BaseStats.TryGetValue(statKey + "perlevel", out growthVal) ? growthVal : 0;
            return baseVal + growth * (champ.Level - 1);
        }

        /// <summary>
        /// TempBuild wins over BuildId. A BuildId with no matching saved build gives 0, as does
        /// having no build at all. Otherwise the stat is summed over every item in every block,
        /// times the item count, so three items of 20 with counts 1, 1 and 2 give 80.
        /// </summary>
        private double GetItemStat(MatchUpChampion champ, string statKey)
        {
            // Temp src definie par l'utilisateur prevaut toujours (quel que soit le chemin d'assignation)
            ItemBuild? build = champ.TempBuild;
            if (build == null && champ.BuildId != null)
                build = ItemBuildService.Builds.FirstOrDefault(b => b.Id == champ.BuildId);

            if (build == null) return 0;

            return build.Blocks
                .SelectMany(b => b.Items)
                .Sum(i => i.Stats.TryGetValue(statKey, out var val) ? val * i.Count : 0);
        }
    }
}
