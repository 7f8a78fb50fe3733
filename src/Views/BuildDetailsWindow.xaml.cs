/*
 * Shows the combined stats and gold cost of one ItemBuild in a WPF window. A combo box offers the
 * whole build or any single block, and each selection is handled by
 * BlockSelector_SelectionChanged. That handler gathers the chosen items and passes them to
 * DisplayStats. DisplayStats looks up every item's stats in the DDragonItemService cache, sums
 * them by stat key weighted by item count, and rebuilds StatsPanel as a gold row, a separator and
 * one coloured row per stat. The window subscribes to Loc.I.LanguageChanged when built and
 * unsubscribes in OnClosed; each change rebuilds the title and selector in the new language.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class BuildDetailsWindow : Window, ILocalizable
    {
        /// <summary>
        /// Keys in this set hold fractional values that DisplayStats multiplies by 100 and shows
        /// with one decimal and a percent sign. Every other key is shown as a whole number.
        /// </summary>
        private static readonly HashSet<string> _percentStats = new()
        {
            "FlatCritChanceMod", "PercentAttackSpeedMod", "PercentCooldownMod",
            "PercentArmorPenetrationMod", "PercentMagicPenetrationMod",
            "PercentLifeStealMod", "OmniVamp", "Tenacity", "PercentHealingMod"
        };

        /// <summary>
        /// Maps a stat key to a pack URI for its icon. A key with no entry still gets a row, but
        /// its 28-pixel icon column stays empty.
        /// </summary>
        private static readonly Dictionary<string, string> _statIcons = new()
        {
            { "FlatPhysicalDamageMod", "pack://application:,,,/Images/Stats/Attack_damage.png" },
            { "FlatMagicDamageMod", "pack://application:,,,/Images/Stats/Ability_power.png" },
            { "FlatHPPoolMod", "pack://application:,,,/Images/Stats/Health.png" },
            { "FlatMPPoolMod", "pack://application:,,,/Images/Stats/Mana.png" },
            { "FlatArmorMod", "pack://application:,,,/Images/Stats/Armor.png" },
            { "FlatSpellBlockMod", "pack://application:,,,/Images/Stats/Magic_resistance.png" },
            { "FlatArmorPenetrationMod", "pack://application:,,,/Images/Stats/Armor_penetration.png" },
            { "FlatMagicPenetrationMod", "pack://application:,,,/Images/Stats/Magic_penetration.png" },
            { "FlatMovementSpeedMod", "pack://application:,,,/Images/Stats/Movement_speed.png" },
            { "FlatCritChanceMod", "pack://application:,,,/Images/Stats/Critical_strike_chance.png" },
            { "FlatHPRegenMod", "pack://application:,,,/Images/Stats/Health.png" },
            { "FlatMPRegenMod", "pack://application:,,,/Images/Stats/Mana.png" },
            { "PercentAttackSpeedMod", "pack://application:,,,/Images/Stats/Attack_speed.png" },
            { "PercentCooldownMod", "pack://application:,,,/Images/Stats/Ability_haste.png" },
            { "PercentArmorPenetrationMod", "pack://application:,,,/Images/Stats/Armor_penetration.png" },
            { "PercentMagicPenetrationMod", "pack://application:,,,/Images/Stats/Magic_penetration.png" },
            { "PercentLifeStealMod", "pack://application:,,,/Images/Stats/Omnivamp.png" },
            { "OmniVamp", "pack://application:,,,/Images/Stats/Omnivamp.png" },
            { "Tenacity", "pack://application:,,,/Images/Stats/Adaptive_Force.png" },
            { "PercentHealingMod", "pack://application:,,,/Images/Stats/Heal_and_shield_power.png" },
        };

        /// <summary>
        /// The build passed to the constructor. It is read again for the title on relocalization
        /// and for the whole-build aggregation, and is never replaced.
        /// </summary>
        private readonly ItemBuild _build;

        // Indices des stats affichées, en clé ↔ valeur clé de langue.
        private static Dictionary<string, string> _statLabels => new Dictionary<string, string>
        {
            { "FlatPhysicalDamageMod",      Loc.I.T.Game.Stats.AttackDamage },
            { "FlatMagicDamageMod",         Loc.I.T.Game.Stats.AbilityPower },
            { "FlatHPPoolMod",              Loc.I.T.Game.Stats.Health },
            { "FlatMPPoolMod",              Loc.I.T.Game.Stats.Mana },
            { "FlatArmorMod",               Loc.I.T.Game.Stats.Armor },
            { "FlatSpellBlockMod",          Loc.I.T.Game.Stats.MagicResist },
            { "FlatArmorPenetrationMod",    Loc.I.T.Game.Stats.Lethality },
            { "FlatMagicPenetrationMod",    Loc.I.T.Game.Stats.MagicPen },
            { "FlatMovementSpeedMod",       Loc.I.T.Game.Stats.MoveSpeed },
            { "FlatCritChanceMod",          Loc.I.T.Game.Stats.Crit },
            { "FlatHPRegenMod",             Loc.I.T.Game.Stats.HealthRegen },
            { "FlatMPRegenMod",             Loc.I.T.Game.Stats.ManaRegen },
            { "PercentAttackSpeedMod",      Loc.I.T.Game.Stats.AttackSpeed },
            { "PercentCooldownMod",         Loc.I.T.Game.Stats.AbilityHaste },
            { "PercentArmorPenetrationMod", Loc.I.T.Game.Stats.ArmorPenPercent },
            { "PercentMagicPenetrationMod", Loc.I.T.Game.Stats.MagicPenPercent },
            { "PercentLifeStealMod",        Loc.I.T.Game.Stats.LifeSteal },
            { "OmniVamp",                   Loc.I.T.Game.Stats.Omnivamp },
            { "Tenacity",                   Loc.I.T.Game.Stats.Tenacity },
            { "PercentHealingMod",          Loc.I.T.Game.Stats.Heal },
        };

        /// <summary>
        /// Stats only appear after LoadBlockSelector sets the selection to index 0, which
        /// BlockSelector_SelectionChanged handles by drawing the whole build.
        /// </summary>
        public BuildDetailsWindow(ItemBuild build)
        {
            // BuildTitle, BlockSelector and StatsPanel only exist after this call, so it must come
            // before any of them is used.
            InitializeComponent();
            _build = build;
            BuildTitle.Text = string.Format(Loc.I.T.Builder.Details.TitleNamed, build.Name, build.Champion);

            // A subscribed handler keeps this window reachable from Loc.I, which is why OnClosed
            // removes it again.
            Loc.I.LanguageChanged += OnLanguageChanged;
            LoadBlockSelector();
        }

        /// <summary>
        /// The language argument is ignored, because RelocalizeUi reads every string back from
        /// Loc.I.T.
        /// </summary>
        private void OnLanguageChanged(Logiciel_Assistant_LOL.I18n.Lang lang) => RelocalizeUi();

        /// <summary>
        /// The selector has to be rebuilt because the whole-build entry carries a localized
        /// caption. The stat labels also change, since _statLabels builds a fresh dictionary in the
        /// current language each time it is read.
        /// </summary>
        public void RelocalizeUi()
        {
            BuildTitle.Text = string.Format(Loc.I.T.Builder.Details.TitleNamed, _build.Name, _build.Champion);
            // LoadBlockSelector resets the selection to 0, so the current index is saved first.
            // For example, index 2 (the second block) is restored afterwards if the build still
            // has that many entries, which redraws the stats a second time with the new labels.
            int idx = BlockSelector.SelectedIndex;
            LoadBlockSelector();
            if (idx >= 0 && idx < BlockSelector.Items.Count)
                BlockSelector.SelectedIndex = idx;
        }

        /// <summary>
        /// Unsubscribing here stops a closed window from being relocalized and lets it be
        /// collected.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            Loc.I.LanguageChanged -= OnLanguageChanged;
            base.OnClosed(e);
        }

        /// <summary>
        /// Entry 0 is the whole build and carries a null Tag. Entry i+1 is _build.Blocks[i] and
        /// carries that block's item list as its Tag, and RelocalizeUi's index restore depends on
        /// this fixed layout.
        /// </summary>
        private void LoadBlockSelector()
        {
            // Clearing the items leaves nothing selected. Any SelectionChanged raised at this
            // point finds no ComboBoxItem and returns without touching the stats.
            BlockSelector.Items.Clear();

            // Whole build option
            BlockSelector.Items.Add(new ComboBoxItem { Content = Loc.I.T.Builder.Details.WholeBuild, Tag = null, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White) });

            // The handler reads each Tag with "as List<BuildItem>", so a Tag of any other type
            // falls back to the whole-build aggregation.
            foreach (var block in _build.Blocks)
            {
                BlockSelector.Items.Add(new ComboBoxItem
                {
                    Content = block.Title,
                    Tag = block.Items,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)
                });
            }

            // This selection is what triggers the first stats display, and each rebuild redraws
            // it.
            BlockSelector.SelectedIndex = 0;
        }

        /// <summary>
        /// A null or non-list Tag means the whole build. Otherwise only the items of the chosen
        /// block are summed.
        /// </summary>
        private void BlockSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BlockSelector.SelectedItem is not ComboBoxItem item) return;

            // Flattening keeps duplicates. An item listed in two blocks with Count 1 each is
            // counted twice, both in the stats and in the gold total.
            var items = item.Tag as List<BuildItem>
                ?? _build.Blocks.SelectMany(b => b.Items).ToList(); // Whole build

            DisplayStats(items);
        }

        /// <summary>
        /// Rebuilds StatsPanel from nothing on every call, so the panel never holds rows from an
        /// earlier selection or language.
        /// </summary>
        private void DisplayStats(List<BuildItem> items)
        {
            StatsPanel.Children.Clear();

            // Récupère les stats depuis le cache DDragon pour chaque item
            var fullItems = items
                .Select(item =>
                {
                    // A linear search of the cached item list by Id for each build item.
                    var full = Services.DDragonItemService.Items
                        .FirstOrDefault(i => i.Id == item.Id);
                    // Cached stats win when the item is found and has stats. An item missing from
                    // the cache, or found without stats, uses the stats stored on the build item
                    // itself.
                    return new { Item = item, Stats = full?.Stats ?? item.Stats };
                })
                .ToList();

            // Totals are keyed by the raw stat key, so the same stat from different items adds up
            // in one entry.
            var totalStats = new Dictionary<string, double>();
            // The order in which the _statLabels dictionary enumerates its keys becomes the
            // display order of the stat rows.
            var sortOrder = _statLabels.Keys.ToList();
            foreach (var entry in fullItems)
            {
                // Each unit of an item adds its stats once. An item with Count 2 and
                // FlatPhysicalDamageMod 40 adds 80, and Count 0 adds nothing.
                for (int i = 0; i < entry.Item.Count; i++)
                {
                    foreach (var s in entry.Stats)
                    {
                        if (!totalStats.ContainsKey(s.Key))
                            totalStats[s.Key] = 0;
                        totalStats[s.Key] += s.Value;
                    }
                }
            }

            // Or total en premier
            int totalGold = items.Sum(i => i.Gold * i.Count);
            // Gold is taken from the build items' own Gold times Count, not from the cache. For
            // example, two items at 1300 give 2600, shown as "2600g". Its three columns (28 px
            // icon, star label, auto value) match the stat rows below so everything lines up.
            var goldRow = new Grid { Margin = new Thickness(0, 0, 0, 4) };
            goldRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
            goldRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            goldRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var goldImg = new System.Windows.Controls.Image { Width = 20, Height = 20 };
            // A failed image load is swallowed, so the row still shows with an empty icon cell.
            try
            {
                var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new System.Uri("pack://application:,,,/Images/Stats/Gold.png", System.UriKind.Absolute);
                // Decoding at 20 pixels wide matches the displayed size and avoids holding the
                // full-resolution bitmap.
                bitmap.DecodePixelWidth = 20;
                bitmap.EndInit();
                goldImg.Source = bitmap;
            }
            catch { }
            Grid.SetColumn(goldImg, 0);
            goldRow.Children.Add(goldImg);

            // The label and the value share the same gold-orange brush colour, set apart from the
            // per-stat colours.
            var goldLabel = new TextBlock
            {
                Text = Loc.I.T.Builder.Details.TotalGold,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(249, 168, 37)),
                FontSize = 13, FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 0, 0)
            };
            var goldValue = new TextBlock
            {
                Text = $"{totalGold}g",
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(249, 168, 37)),
                FontSize = 13, FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(goldLabel, 1);
            Grid.SetColumn(goldValue, 2);
            goldRow.Children.Add(goldLabel);
            goldRow.Children.Add(goldValue);
            StatsPanel.Children.Add(goldRow);

            // A one-pixel line of translucent white (alpha 60 of 255) separates the gold row from
            // the stats.
            StatsPanel.Children.Add(new Border
            {
                Height = 1,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(60, 255, 255, 255)),
                Margin = new Thickness(0, 8, 0, 8)
            });

            // Reading the property once keeps a single dictionary for the loop, instead of
            // building a new one for each label lookup.
            var displayStats = _statLabels;

            bool hasStats = false;
            // Totals of exactly zero and keys with no label are dropped. A stat that only appears
            // in cache data but has no entry in _statLabels is never shown.
            var sorted = totalStats
                .Where(s => s.Value != 0 && displayStats.ContainsKey(s.Key))
                .OrderBy(s => { var idx = sortOrder.IndexOf(s.Key); return idx < 0 ? int.MaxValue : idx; });

            foreach (var kvp in sorted)
            {
                // The flag tracks whether at least one row was written, so that the empty-state
                // message can replace the list.
                hasStats = true;
                string label = displayStats[kvp.Key];
                bool isPercent = _percentStats.Contains(kvp.Key);
                // Loc.I.Culture supplies the decimal separator. A percent total of 0.25 becomes
                // "+25.0%" (or "+25,0%" under a comma culture), and a flat total of 40 becomes
                // "+40".
                string value = isPercent
                    ? string.Format(Loc.I.Culture, "+{0:F1}%", kvp.Value * 100)
                    : string.Format(Loc.I.Culture, "+{0:F0}", kvp.Value);
                // The chosen colour is used for both the label and the value of the row.
                var color = kvp.Key switch
                {
                    "FlatPhysicalDamageMod" => System.Windows.Media.Color.FromRgb(255, 152, 0),   // orange — AD
                    "FlatMagicDamageMod" => System.Windows.Media.Color.FromRgb(138, 99, 255),     // violet — AP
                    "FlatHPPoolMod" => System.Windows.Media.Color.FromRgb(76, 175, 80),           // vert — HP
                    "FlatMPPoolMod" => System.Windows.Media.Color.FromRgb(33, 150, 243),          // bleu — Mana
                    "FlatArmorMod" => System.Windows.Media.Color.FromRgb(212, 175, 55),           // doré — Armor
                    "FlatSpellBlockMod" => System.Windows.Media.Color.FromRgb(0, 229, 255),       // cyan — MR
                    "FlatArmorPenetrationMod" => System.Windows.Media.Color.FromRgb(229, 57, 53), // rouge — Lethality
                    "FlatMagicPenetrationMod" => System.Windows.Media.Color.FromRgb(186, 104, 200),// violet clair — MPen flat
                    "FlatMovementSpeedMod" => System.Windows.Media.Color.FromRgb(245, 245, 220),  // beige — MS
                    "FlatCritChanceMod" => System.Windows.Media.Color.FromRgb(255, 214, 0),       // jaune — Crit
                    "FlatHPRegenMod" => System.Windows.Media.Color.FromRgb(56, 142, 60),         // vert foncé — HP Regen
                    "FlatMPRegenMod" => System.Windows.Media.Color.FromRgb(13, 71, 161),         // bleu foncé — Mana Regen
                    "PercentAttackSpeedMod" => System.Windows.Media.Color.FromRgb(255, 193, 7),  // jaune vif — AS%
                    "PercentCooldownMod" => System.Windows.Media.Color.FromRgb(224, 224, 224),   // blanc — CDR%
                    "PercentArmorPenetrationMod" => System.Windows.Media.Color.FromRgb(239, 83, 80), // rouge — ArmorPen%
                    "PercentMagicPenetrationMod" => System.Windows.Media.Color.FromRgb(171, 71, 188),// violet — MagicPen%
                    "PercentLifeStealMod" => System.Windows.Media.Color.FromRgb(211, 47, 47),     // rouge foncé — LifeSteal
                    "OmniVamp" => System.Windows.Media.Color.FromRgb(183, 28, 28),      // rouge très foncé — Omnivamp
                    "Tenacity" => System.Windows.Media.Color.FromRgb(149, 117, 205),    // lavande — Tenacity
                    "PercentHealingMod" => System.Windows.Media.Color.FromRgb(102, 187, 106), // vert clair — Heal&Shield
                    _ => System.Windows.Media.Color.FromRgb(200, 200, 200)                  // gris — fallback
                };

                // With three strings and a brush, this call resolves to the overload that takes a
                // stat key, so the row gets its icon from _statIcons.
                AddStatRow(kvp.Key, label, value, new System.Windows.Media.SolidColorBrush(color));
            }

            // This also covers an empty block, which still shows the gold row with "0g" above the
            // message.
            if (!hasStats)
            {
                StatsPanel.Children.Add(new TextBlock
                {
                    Text = Loc.I.T.Builder.Details.NoStats,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(120, 120, 140)),
                    FontSize = 12,
                    Margin = new Thickness(0, 8, 0, 0)
                });
            }
        }

        /// <summary>
        /// A two-column row without an icon. The label is always in a fixed grey and only the value
        /// uses the given brush, so it does not align with the three-column gold and stat rows.
        /// </summary>
        private void AddStatRow(string label, string value, System.Windows.Media.SolidColorBrush valueColor, bool isBold = false)
        {
            var row = new Grid { Margin = new Thickness(0, 4, 0, 4) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var nameBlock = new TextBlock
            {
                Text = label,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(160, 160, 180)),
                FontSize = 13,
                FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal,
                VerticalAlignment = VerticalAlignment.Center
            };
            var valueBlock = new TextBlock
            {
                Text = value,
                Foreground = valueColor,
                FontSize = 13, FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };

            Grid.SetColumn(nameBlock, 0);
            Grid.SetColumn(valueBlock, 1);
            row.Children.Add(nameBlock);
            row.Children.Add(valueBlock);
            StatsPanel.Children.Add(row);
        }

        /// <summary>
        /// The layout matches the gold row: a fixed 28-pixel icon column, a label that takes the
        /// remaining width and a value sized to its text.
        /// </summary>
        private void AddStatRow(string statKey, string label, string value, System.Windows.Media.SolidColorBrush valueColor, bool isBold = false)
        {
            var row = new Grid { Margin = new Thickness(0, 4, 0, 4) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Icône
            if (_statIcons.TryGetValue(statKey, out string? iconUri))
            {
                // Uniform stretch keeps the icon's aspect ratio within the 20-by-20 box.
                var img = new System.Windows.Controls.Image
                {
                    Width = 20,
                    Height = 20,
                    Stretch = System.Windows.Media.Stretch.Uniform
                };
                // A pack URI that cannot be resolved is swallowed here, so a missing icon leaves
                // the cell blank instead of stopping the whole panel.
                try
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new System.Uri(iconUri, System.UriKind.Absolute);
                    bitmap.DecodePixelWidth = 20;
                    bitmap.EndInit();
                    img.Source = bitmap;
                }
                catch { }
                Grid.SetColumn(img, 0);
                row.Children.Add(img);
            }

            // Unlike the icon-less overload, the label here takes the stat's own colour. The
            // 6-pixel left margin keeps it clear of the icon.
            var nameBlock = new TextBlock
            {
                Text = label,
                Foreground = valueColor,
                FontSize = 13,
                FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 0, 0)
            };
            var valueBlock = new TextBlock
            {
                Text = value,
                Foreground = valueColor,
                FontSize = 13, FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Column 0 is left empty when the key has no icon, so labels still start at the same
            // horizontal position.
            Grid.SetColumn(nameBlock, 1);
            Grid.SetColumn(valueBlock, 2);
            row.Children.Add(nameBlock);
            row.Children.Add(valueBlock);
            StatsPanel.Children.Add(row);
        }
    }
}
