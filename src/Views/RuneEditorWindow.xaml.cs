/*
 * Edits a rune page: a primary tree with a keystone and three row perks, a secondary tree with two
 * perks from rows 1–3, and three shards. The constructor seeds state from an existing page, and
 * InitAsync loads rune data before the first render. Each icon click changes the state fields and
 * calls RefreshAll, which rebuilds every panel from those fields and re-validates, so no panel
 * keeps its own selection. Ok puts a complete page in Result, Clear sets Cleared with a null
 * Result, and both set DialogResult to true; Cancel sets it to false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views
{
    /// <summary>
    /// Rune-page editor for a champion's build.
    /// </summary>
    public partial class RuneEditorWindow : Window
    {
        /// <summary>
        /// Set only by Ok_Click, which requires a complete page. Otherwise it stays null.
        /// </summary>
        public RunePage? Result { get; private set; }

        /// <summary>True when the user chose to remove the rune map outright
        /// rather than save a completed page.</summary>
        public bool Cleared { get; private set; }

        /// <summary>
        /// Tree and keystone ids use 0 for "nothing chosen"; validation and BuildPage both rely on
        /// this.
        /// </summary>
        private int _primaryTree;
        private int _keystone;
        /// <summary>
        /// Maps primary rows 1–3 to perk ids. Row 0 is the keystone and is held in _keystone
        /// instead.
        /// </summary>
        private readonly Dictionary<int, int> _primaryPerks = new();

        private int _secondaryTree;
        /// <summary>
        /// Keyed by the secondary tree's row index (1–3). The click handler trims it back to two
        /// entries.
        /// </summary>
        private readonly Dictionary<int, int> _secondaryPerks = new();

        /// <summary>
        /// Keyed by shard row 0–2.
        /// </summary>
        private readonly Dictionary<int, int> _shards = new();

        // Perk ids waiting to be matched back to slots after a (re)load.
        private List<int> _pendingSecondaryPerks = new();

        /// <summary>
        /// LoadExisting must run before InitAsync so the first render shows the existing choices.
        /// InitAsync is started without awaiting, so the window appears while data loads.
        /// </summary>
        public RuneEditorWindow(string buildName, RunePage? existing)
        {
            InitializeComponent();
            // A blank or whitespace build name falls back to the untitled header.
            HeaderTitle.Text = string.IsNullOrWhiteSpace(buildName)
                ? Loc.I.T.Builder.Runes.Title
                : string.Format(Loc.I.T.Builder.Runes.TitleNamed, buildName);
            LoadExisting(existing);
            _ = InitAsync();
        }

        /// <summary>
        /// Primary perks and shards are stored by list position. Secondary perks cannot be, because
        /// the list holds only the chosen ids and not their rows. They wait in
        /// _pendingSecondaryPerks until tree data can place them. A null page leaves every field at
        /// 0 or empty.
        /// </summary>
        private void LoadExisting(RunePage? page)
        {
            if (page?.Primary != null)
            {
                _primaryTree = page.Primary.Tree;
                _keystone = page.Primary.Keystone;
                // Perks map to rows by order, and entries past the third are dropped. For example,
                // [a,b,c,d] gives rows 1→a, 2→b, 3→c.
                for (int i = 0; i < page.Primary.Perks.Count && i < 3; i++)
                    _primaryPerks[i + 1] = page.Primary.Perks[i];
            }

            if (page?.Secondary != null)
            {
                _secondaryTree = page.Secondary.Tree;
                _pendingSecondaryPerks = new List<int>(page.Secondary.Perks);
            }

            if (page?.Shards != null)
            {
                for (int i = 0; i < page.Shards.Count && i < 3; i++)
                    _shards[i] = page.Shards[i];
            }
        }

        private async Task InitAsync()
        {
            StatusText.Text = Loc.I.T.Builder.Runes.Loading;
            await RuneDataService.LoadAsync();

            // The updates after the await touch controls, so they run through the application
            // dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // If loading fails, the status turns red and nothing is rendered, so no selectors
                // appear.
                if (!RuneDataService.IsLoaded)
                {
                    StatusText.Text = Loc.I.T.Builder.Runes.Unavailable + Loc.I.T.Builder.Runes.UnavailableHint;
                    StatusText.Foreground = new SolidColorBrush(Color.FromRgb(229, 57, 53));
                    return;
                }

                StatusText.Text = Loc.I.T.Builder.Runes.AppliedNote;
                // Reattaching must come before RefreshAll so the secondary row highlights and the
                // validation count include the loaded perks.
                ReattachSecondarySlots();
                RefreshAll();
            });
        }

        /// <summary>
        /// Rebuilds the secondary slot picks from remembered perk ids once the
        /// tree data is available (the initial render only had ids, no slots).
        /// </summary>
        private void ReattachSecondarySlots()
        {
            // This clears the current secondary picks and rebuilds them only from the pending
            // list. It is meant to run once, right after loading.
            _secondaryPerks.Clear();
            if (_pendingSecondaryPerks.Count == 0) return;
            var tree = RuneDataService.TreeById(_secondaryTree);
            // When the tree id is unknown, the method returns before the pending list is cleared,
            // so the ids are kept.
            if (tree == null) return;
            foreach (int perkId in _pendingSecondaryPerks)
            {
                // Each perk goes to the first row from 1 upward whose runes contain its id. If
                // that row is already filled, the perk is dropped. For example, pending [x,y] both
                // in row 2 gives {2:x}.
                for (int slot = 1; slot < tree.Slots.Count; slot++)
                {
                    if (tree.Slots[slot].Runes.Any(r => r.Id == perkId))
                    {
                        if (_secondaryPerks.ContainsKey(slot)) break; // slot already taken by another perk
                        _secondaryPerks[slot] = perkId;
                        break;
                    }
                }
            }
            _pendingSecondaryPerks.Clear();
        }

        // ── rendering ────────────────────────────────────────────────────────

        private void RefreshAll()
        {
            // Passing 0 as the exclude id shows every tree for the primary selector. The secondary
            // selector hides the primary tree.
            RenderTreeSelector(PrimaryTreesPanel, _primaryTree, 0, OnPrimaryTreeChosen);
            RenderPrimarySlots();
            RenderTreeSelector(SecondaryTreesPanel, _secondaryTree, _primaryTree, OnSecondaryTreeChosen);
            RenderSecondarySlots();
            RenderShards();
            UpdateValidation();
        }

        private void OnPrimaryTreeChosen(int treeId)
        {
            // Re-choosing the current tree keeps its picks. Switching trees resets the keystone
            // and perks, because their ids belong to the old tree.
            if (_primaryTree == treeId) return;
            _primaryTree = treeId;
            _keystone = 0;
            _primaryPerks.Clear();
            // The secondary tree must differ from the primary one.
            if (_secondaryTree == treeId) { _secondaryTree = 0; _secondaryPerks.Clear(); }
            RefreshAll();
        }

        private void OnSecondaryTreeChosen(int treeId)
        {
            // Switching secondary trees drops the perks, since they belong to the previous tree's
            // rows.
            if (_secondaryTree == treeId) return;
            _secondaryTree = treeId;
            _secondaryPerks.Clear();
            RefreshAll();
        }

        private void RenderTreeSelector(WrapPanel panel, int selectedId, int excludeTree,
            System.Action<int> onPick)
        {
            panel.Children.Clear();
            foreach (var tree in RuneDataService.Trees)
            {
                if (excludeTree != 0 && tree.Id == excludeTree) continue;
                // Each foreach iteration gets its own tree variable, so each button's lambda
                // reports its own tree id.
                panel.Children.Add(IconButton(tree.IconUrl, tree.Name, 40,
                    selected: tree.Id == selectedId, onClick: () => onPick(tree.Id)));
            }
        }

        private void RenderPrimarySlots()
        {
            PrimarySlotsPanel.Children.Clear();
            var tree = RuneDataService.TreeById(_primaryTree);
            if (tree == null) return;

            // Row 0 is labelled as the keystone row. Later rows use their slot number, which
            // matches the _primaryPerks keys.
            for (int slot = 0; slot < tree.Slots.Count; slot++)
            {
                // A for-loop variable is shared across iterations, so the lambda needs this copy.
                // Without it, every button would write to the final slot value.
                int captured = slot;
                bool isKeystone = slot == 0;
                PrimarySlotsPanel.Children.Add(RowLabel(isKeystone
                    ? Loc.I.T.Builder.Runes.Keystone
                    : string.Format(Loc.I.T.Builder.Runes.Row, slot)));
                var row = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
                foreach (var rune in tree.Slots[slot].Runes)
                {
                    int runeId = rune.Id;
                    bool selected = isKeystone
                        ? _keystone == runeId
                        : _primaryPerks.GetValueOrDefault(captured) == runeId;
                    row.Children.Add(IconButton(rune.IconUrl, rune.Name, isKeystone ? 46 : 36,
                        selected: selected, onClick: () =>
                        {
                            // Clicking an already selected primary rune re-selects it; nothing
                            // toggles off here, unlike the secondary rows.
                            if (isKeystone) _keystone = runeId;
                            else _primaryPerks[captured] = runeId;
                            RefreshAll();
                        }));
                }
                PrimarySlotsPanel.Children.Add(row);
            }
        }

        private void RenderSecondarySlots()
        {
            SecondarySlotsPanel.Children.Clear();
            var tree = RuneDataService.TreeById(_secondaryTree);
            if (tree == null) return;

            // Slot 0 holds the keystones; secondary only composes from slots 1–3.
            for (int slot = 1; slot < tree.Slots.Count; slot++)
            {
                int captured = slot;
                SecondarySlotsPanel.Children.Add(RowLabel(string.Format(Loc.I.T.Builder.Runes.Row, slot)));
                var row = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
                foreach (var rune in tree.Slots[slot].Runes)
                {
                    int runeId = rune.Id;
                    // This value is captured at render time, which turns the click into a toggle:
                    // clicking a highlighted rune removes its row's pick.
                    bool selected = _secondaryPerks.GetValueOrDefault(captured) == runeId;
                    row.Children.Add(IconButton(rune.IconUrl, rune.Name, 36, selected: selected,
                        onClick: () =>
                        {
                            if (selected) _secondaryPerks.Remove(captured);
                            else
                            {
                                // Picking another rune in a row that is already filled replaces it
                                // and leaves the count unchanged. Only a pick in a new row can
                                // push the count to three.
                                _secondaryPerks[captured] = runeId;
                                // Only two may be active: the oldest pick makes
                                // room.
                                while (_secondaryPerks.Count > 2)
                                {
                                    // Removes the first key other than the new row, in the
                                    // dictionary's enumeration order. For example, with rows {1,3}
                                    // filled, picking row 2 removes whichever of 1 and 3
                                    // enumerates first.
                                    int oldest = _secondaryPerks.Keys.First(k => k != captured);
                                    _secondaryPerks.Remove(oldest);
                                }
                            }
                            RefreshAll();
                        }));
                }
                SecondarySlotsPanel.Children.Add(row);
            }
        }

        private void RenderShards()
        {
            ShardsPanel.Children.Clear();
            // The first two labels are fixed text and the third is localized. Rows past the third
            // fall back to "Row n", where n is slot+1.
            string[] names = { "Offense", "Flex", Loc.I.T.Builder.Runes.Defense };
            // The number of rows shown comes from ShardRows, but BuildPage and validation read
            // only rows 0–2.
            for (int slot = 0; slot < RuneDataService.ShardRows.Count; slot++)
            {
                int captured = slot;
                ShardsPanel.Children.Add(RowLabel(names.ElementAtOrDefault(slot)
                    ?? string.Format(Loc.I.T.Builder.Runes.Row, slot + 1)));
                var row = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
                foreach (var shard in RuneDataService.ShardRows[slot])
                {
                    int shardId = shard.Id;
                    bool selected = _shards.GetValueOrDefault(captured) == shardId;
                    row.Children.Add(IconButton(shard.IconUrl, shard.Name, 32, selected: selected,
                        onClick: () => { _shards[captured] = shardId; RefreshAll(); }));
                }
                ShardsPanel.Children.Add(row);
            }
        }

        private static TextBlock RowLabel(string text) => new()
        {
            Text = text,
            Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 153)),
            FontSize = 10,
            Margin = new Thickness(2, 0, 0, 3),
        };

        /// <summary>
        /// A clickable rune/shard icon in a border that lights up when chosen.
        /// </summary>
        private Border IconButton(string iconUrl, string tooltip, double size, bool selected,
            System.Action onClick)
        {
            // Without a URL, or when creating the bitmap throws, the button shows an empty image
            // but stays clickable.
            var img = new Image { Width = size, Height = size, Stretch = Stretch.Uniform };
            if (!string.IsNullOrWhiteSpace(iconUrl))
            {
                try
                {
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = new System.Uri(iconUrl, System.UriKind.Absolute);
                    // Decodes at twice the display size for sharper scaling. For example, a 36 px
                    // icon decodes 72 px wide.
                    bmp.DecodePixelWidth = (int)(size * 2);
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                    img.Source = bmp;
                }
                catch { }
            }

            // The border is 10 px larger than the icon. Selected icons get a green border, a green
            // tint and full opacity; others are dimmed to 0.62.
            var border = new Border
            {
                Width = size + 10,
                Height = size + 10,
                Margin = new Thickness(0, 0, 6, 6),
                CornerRadius = new CornerRadius(6),
                BorderThickness = new Thickness(2),
                BorderBrush = new SolidColorBrush(selected
                    ? Color.FromRgb(76, 175, 80)
                    : Color.FromArgb(60, 136, 136, 170)),
                Background = new SolidColorBrush(selected
                    ? Color.FromArgb(60, 76, 175, 80)
                    : Color.FromArgb(30, 68, 68, 85)),
                Child = img,
                Cursor = Cursors.Hand,
                ToolTip = tooltip,
                Opacity = selected ? 1.0 : 0.62,
            };
            // Click handlers call RefreshAll, which throws away this border and builds a new one
            // with the updated highlight.
            border.MouseLeftButtonUp += (_, _) => onClick();
            return border;
        }

        // ── validation & confirm ────────────────────────────────────────────

        private RunePage BuildPage() => new()
        {
            Primary = _primaryTree == 0 ? null : new RunePrimary
            {
                Tree = _primaryTree,
                Keystone = _keystone,
                Perks = Enumerable.Range(1, 3)
                    .Select(s => _primaryPerks.GetValueOrDefault(s))
                    .Where(id => id > 0)
                    .ToList(),
            },
            Secondary = _secondaryTree == 0 ? null : new RuneSecondary
            {
                Tree = _secondaryTree,
                Perks = _secondaryPerks.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToList(),
            },
            Shards = Enumerable.Range(0, 3)
                .Select(r => _shards.GetValueOrDefault(r))
                .Where(id => id > 0)
                .ToList(),
        };

        /// <summary>
        /// Enabling OK depends only on the model's IsComplete. The missing-items message below is
        /// built from this window's own counts.
        /// </summary>
        private void UpdateValidation()
        {
            // BuildPage drops zero ids, so the lists shrink when a row is unchosen.
            bool complete = BuildPage().IsComplete;
            OkBtn.IsEnabled = complete;
            OkBtn.Opacity = complete ? 1.0 : 0.45;
            if (complete)
            {
                ValidationText.Text = "";
                return;
            }

            var r = Loc.I.T.Builder.Runes;
            var missing = new List<string>();
            if (_primaryTree == 0)
                missing.Add(r.MissingPrimaryTree);
            else
            {
                if (_keystone == 0) missing.Add(r.MissingKeystone);
                // Counts rows 1–3 that hold a non-zero perk. For example, with only row 2 chosen,
                // perks is 1 and 2 are reported missing.
                int perks = Enumerable.Range(1, 3)
                    .Count(s => _primaryPerks.GetValueOrDefault(s) > 0);
                if (perks < 3) missing.Add(Manque(3 - perks, r.MissingPrimaryOne, r.MissingPrimaryOther));
            }
            // Secondary perks are reported only once a secondary tree is chosen. Without one, only
            // the tree itself is reported.
            if (_secondaryTree == 0)
                missing.Add(r.MissingSecondaryTree);
            else if (_secondaryPerks.Count < 2)
                missing.Add(Manque(2 - _secondaryPerks.Count, r.MissingSecondaryOne, r.MissingSecondaryOther));
            // Counts shard rows 0–2 with a chosen id.
            int shards = Enumerable.Range(0, 3)
                .Count(s => _shards.GetValueOrDefault(s) > 0);
            if (shards < 3) missing.Add(Manque(3 - shards, r.MissingShardsOne, r.MissingShardsOther));

            // Example: a keystone and one primary perk, no secondary tree and two shards produce
            // the Missing prefix followed by "two primary perks, secondary tree, one shard" in
            // their localized forms, ending with a period.
            ValidationText.Text = r.Missing + string.Join(", ", missing) + ".";

            // Loc.I.Plural chooses between the one and other forms for the count, and the count is
            // then formatted into the chosen text at {0}.
            static string Manque(int combien, string one, string other)
                => string.Format(Loc.I.Plural(combien, one, other), combien);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            var page = BuildPage();
            // Guards against confirming an incomplete page even if the button were clicked while
            // disabled.
            if (!page.IsComplete) return;
            Result = page;
            // Setting DialogResult ends the dialog; the caller then reads Result.
            DialogResult = true;
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than Yes leaves the editor open with its state unchanged.
            if (MessageBox.Show(Loc.I.T.Builder.Runes.ConfirmClear, Loc.I.T.Common.ConfirmTitle,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            // A cleared result is signalled by Cleared, not by Result alone, because Cancel also
            // leaves Result null.
            Result = null;
            Cleared = true;
            DialogResult = true;
        }

        /// <summary>
        /// Cancel leaves Result null and Cleared false.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
