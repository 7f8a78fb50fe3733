/*
 * Shows one build item at a time in a detail window: its icon, name, cost, tags, coloured stat
 * rows, a description cleaned of HTML markup, and clickable tiles for the items it is built from
 * and builds into. DisplayItem is the single render path; the constructor, language changes, the
 * Prev/Next buttons and the tile clicks all just move _currentIndex (or extend _items) and call it
 * again. Every render clears both panels and rebuilds them from scratch, so no control survives
 * from one item to the next. Localized strings are read from Loc.I at render time, so re-rendering
 * is enough to switch language.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Views;

public partial class ItemDetailWindow : ILocalizable
{
    /// <summary>
    /// List browsed by Prev/Next; a tile click that opens an item not yet present swaps in a new
    /// copy with it appended, so the caller's list is never modified.
    /// </summary>
    private List<BuildItem> _items;
    /// <summary>
    /// Must stay a valid index into _items: DisplayItem indexes without a bounds check, so an empty
    /// list or an out-of-range start index throws.
    /// </summary>
    private int _currentIndex;

    /// <summary>
    /// Text colour per stat key for both the stat name and its value; keys match those of
    /// _statDisplay.
    /// </summary>
    private static readonly Dictionary<string, Color> _statColors = new()
    {
        ["FlatPhysicalDamageMod"] = Color.FromRgb(255, 152, 0),
        ["FlatMagicDamageMod"] = Color.FromRgb(138, 99, 255),
        ["FlatHPPoolMod"] = Color.FromRgb(76, 175, 80),
        ["FlatMPPoolMod"] = Color.FromRgb(33, 150, 243),
        ["FlatArmorMod"] = Color.FromRgb(212, 175, 55),
        ["FlatSpellBlockMod"] = Color.FromRgb(0, 229, 255),
        ["FlatArmorPenetrationMod"] = Color.FromRgb(229, 57, 53),
        ["FlatMagicPenetrationMod"] = Color.FromRgb(186, 104, 200),
        ["FlatMovementSpeedMod"] = Color.FromRgb(245, 245, 220),
        ["FlatCritChanceMod"] = Color.FromRgb(255, 214, 0),
        ["FlatHPRegenMod"] = Color.FromRgb(56, 142, 60),
        ["FlatMPRegenMod"] = Color.FromRgb(13, 71, 161),
        ["PercentAttackSpeedMod"] = Color.FromRgb(255, 193, 7),
        ["PercentCooldownMod"] = Color.FromRgb(224, 224, 224),
        ["PercentArmorPenetrationMod"] = Color.FromRgb(239, 83, 80),
        ["PercentMagicPenetrationMod"] = Color.FromRgb(171, 71, 188),
        ["PercentLifeStealMod"] = Color.FromRgb(211, 47, 47),
        ["OmniVamp"] = Color.FromRgb(183, 28, 28),
        ["Tenacity"] = Color.FromRgb(149, 117, 205),
        ["PercentHealingMod"] = Color.FromRgb(102, 187, 106),
    };

    /// <summary>
    /// Expression-bodied, so each read builds a fresh dictionary with labels from the current
    /// language; this is what lets a re-render pick up a language change. IsPercent marks stats
    /// whose raw value is a fraction to be shown multiplied by 100.
    /// </summary>
    private static Dictionary<string, (string Name, string Icon, bool IsPercent)> _statDisplay => new()
    {
        ["FlatPhysicalDamageMod"] = (Loc.I.T.Game.Stats.AttackDamage, "pack://application:,,,/Images/Stats/Attack_damage.png", false),
        ["FlatMagicDamageMod"] = (Loc.I.T.Game.Stats.AbilityPower, "pack://application:,,,/Images/Stats/Ability_power.png", false),
        ["FlatHPPoolMod"] = (Loc.I.T.Game.Stats.Health, "pack://application:,,,/Images/Stats/Health.png", false),
        ["FlatMPPoolMod"] = (Loc.I.T.Game.Stats.Mana, "pack://application:,,,/Images/Stats/Mana.png", false),
        ["FlatArmorMod"] = (Loc.I.T.Game.Stats.Armor, "pack://application:,,,/Images/Stats/Armor.png", false),
        ["FlatSpellBlockMod"] = (Loc.I.T.Game.Stats.MagicResist, "pack://application:,,,/Images/Stats/Magic_resistance.png", false),
        ["FlatArmorPenetrationMod"] = (Loc.I.T.Game.Stats.Lethality, "pack://application:,,,/Images/Stats/Armor_penetration.png", false),
        ["FlatMagicPenetrationMod"] = (Loc.I.T.Game.Stats.MagicPen, "pack://application:,,,/Images/Stats/Magic_penetration.png", false),
        ["FlatMovementSpeedMod"] = (Loc.I.T.Game.Stats.MoveSpeed, "pack://application:,,,/Images/Stats/Movement_speed.png", false),
        ["FlatCritChanceMod"] = (Loc.I.T.Game.Stats.Crit, "pack://application:,,,/Images/Stats/Critical_strike_chance.png", true),
        ["FlatHPRegenMod"] = (Loc.I.T.Game.Stats.HealthRegen, "pack://application:,,,/Images/Stats/Health_regeneration.png", false),
        ["FlatMPRegenMod"] = (Loc.I.T.Game.Stats.ManaRegen, "pack://application:,,,/Images/Stats/Mana_regeneration.png", false),
        ["PercentAttackSpeedMod"] = (Loc.I.T.Game.Stats.AttackSpeed, "pack://application:,,,/Images/Stats/Attack_speed.png", true),
        ["PercentCooldownMod"] = (Loc.I.T.Game.Stats.AbilityHaste, "pack://application:,,,/Images/Stats/Ability_haste.png", true),
        ["PercentArmorPenetrationMod"] = (Loc.I.T.Game.Stats.ArmorPenPercent, "pack://application:,,,/Images/Stats/Armor_penetration.png", true),
        ["PercentMagicPenetrationMod"] = (Loc.I.T.Game.Stats.MagicPenPercent, "pack://application:,,,/Images/Stats/Magic_penetration.png", true),
        ["PercentLifeStealMod"] = (Loc.I.T.Game.Stats.LifeSteal, "pack://application:,,,/Images/Stats/Life_steal.png", true),
        ["OmniVamp"] = (Loc.I.T.Game.Stats.Omnivamp, "pack://application:,,,/Images/Stats/Omnivamp.png", true),
        ["Tenacity"] = (Loc.I.T.Game.Stats.Tenacity, "pack://application:,,,/Images/Stats/Tenacity.png", true),
        ["PercentHealingMod"] = (Loc.I.T.Game.Stats.Heal, "pack://application:,,,/Images/Stats/Heal_and_shield_power.png", true),
    };

    /// <summary>
    /// startIndex selects the item shown first; owner parents the window to the calling window.
    /// </summary>
    public ItemDetailWindow(List<BuildItem> items, int startIndex, Window owner)
    {
        InitializeComponent();
        Owner = owner;
        _items = items;
        _currentIndex = startIndex;
        // Subscribing to the global language event keeps this window reachable from Loc.I until
        // OnClosed removes the handler.
        Loc.I.LanguageChanged += OnLanguageChanged;
        DisplayItem();
    }

    /// <summary>
    /// A language change simply redraws the current item, since every label is fetched anew in
    /// DisplayItem.
    /// </summary>
    private void OnLanguageChanged(Lang lang) => RelocalizeUi();
    public void RelocalizeUi() => DisplayItem();

    protected override void OnClosed(EventArgs e)
    {
        // Unsubscribing here keeps the long-lived Loc.I from holding a closed window and redrawing
        // it.
        Loc.I.LanguageChanged -= OnLanguageChanged;
        base.OnClosed(e);
    }

    /// <summary>
    /// Rebuilds the whole view for _items[_currentIndex], rendering sections in this order: header,
    /// stats, description, then components and upgrades.
    /// </summary>
    private void DisplayItem()
    {
        var item = _items[_currentIndex];

        // Icône
        try
        {
            var bmp = new System.Windows.Media.Imaging.BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(item.IconUrl);
            // Decoding at 64 px wide keeps the memory use small whatever the source image size; if
            // loading throws, the empty catch leaves the previous icon in place.
            bmp.DecodePixelWidth = 64;
            bmp.EndInit();
            ItemIcon.Source = bmp;
        }
        catch { }

        ItemName.Text = item.Name;
        // A cost of 0 shows the localized "free" text; any other cost shows as e.g. 3000 becoming
        // "3000g".
        ItemGold.Text = item.Gold == 0 ? Loc.I.T.Common.Free : $"{item.Gold}g";
        ItemTags.Text = item.Tags.Count > 0 ? string.Join(" · ", item.Tags) : Loc.I.T.Builder.Item.NoTag;

        // TitleNamed is a format string whose {0} receives the item name.
        Title = string.Format(Loc.I.T.Builder.Item.TitleNamed, item.Name);

        // Contenu
        ContentPanel.Children.Clear();
        // Both panels are emptied before rebuilding, otherwise sections from the previous item
        // would pile up below the new ones.
        CraftPanel.Children.Clear();

        // Stats
        if (item.Stats.Count > 0)
        {
            ContentPanel.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Builder.Item.Stats,
                Foreground = new System.Windows.Media.SolidColorBrush(Color.FromRgb(124, 131, 253)),
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 8)
            });

            // Read the property once so the dictionary is built once per render rather than once
            // per stat.
            var statDisplay = _statDisplay;
            foreach (var (statName, statValue) in item.Stats)
            {
                // Stat keys with no display entry are dropped silently, so unknown stats never
                // produce a row.
                if (!statDisplay.TryGetValue(statName, out var display)) continue;

                // Grey is the fallback for a key that has a label but no colour entry.
                var color = _statColors.TryGetValue(statName, out var c) ? c : Color.FromRgb(200, 200, 200);

                // Three columns: a fixed 24 px slot for the icon, the name taking the remaining
                // width, and the value sized to its text at the right edge.
                var grid = new Grid { Margin = new Thickness(0, 3, 0, 3) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Icône stat
                var iconImg = new Image { Width = 18, Height = 18, Stretch = System.Windows.Media.Stretch.Uniform };
                try
                {
                    var iconBmp = new System.Windows.Media.Imaging.BitmapImage();
                    iconBmp.BeginInit();
                    // Pack URIs point at images compiled into the application; a failed load
                    // leaves the row without an icon.
                    iconBmp.UriSource = new Uri(display.Icon, UriKind.Absolute);
                    iconBmp.DecodePixelWidth = 18;
                    iconBmp.EndInit();
                    iconImg.Source = iconBmp;
                }
                catch { }

                var nameText = new TextBlock
                {
                    Text = display.Name,
                    Foreground = new System.Windows.Media.SolidColorBrush(color),
                    FontSize = 12,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(6, 0, 0, 0)
                };

                // Percent stats are stored as fractions: 0.25 becomes "+25.0%", and crit chance
                // 0.2 becomes "+20.0%". Flat stats round to whole numbers, so 40 gives "+40".
                // Loc.I.Culture picks the decimal separator, so a comma culture shows "+25,0%".
                var valueStr = display.IsPercent
                    ? string.Format(Loc.I.Culture, "+{0:F1}%", statValue * 100)
                    : string.Format(Loc.I.Culture, "+{0:F0}", statValue);

                var valueText = new TextBlock
                {
                    Text = valueStr,
                    Foreground = new System.Windows.Media.SolidColorBrush(color),
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center
                };

                Grid.SetColumn(iconImg, 0);
                Grid.SetColumn(nameText, 1);
                Grid.SetColumn(valueText, 2);
                grid.Children.Add(iconImg);
                grid.Children.Add(nameText);
                grid.Children.Add(valueText);

                ContentPanel.Children.Add(grid);
            }

            // Séparateur
            ContentPanel.Children.Add(new Border
            {
                Height = 1,
                Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(60, 255, 255, 255)),
                Margin = new Thickness(0, 10, 0, 10)
            });
        }

        // Description
        ContentPanel.Children.Add(new TextBlock
        {
            Text = Loc.I.T.Builder.Item.Description,
            Foreground = new System.Windows.Media.SolidColorBrush(Color.FromRgb(124, 131, 253)),
            FontSize = 13,
            FontWeight = FontWeights.Bold,
            Margin = new Thickness(0, 0, 0, 8)
        });

        // A null description is treated as empty, which ends up as the NoDescription text.
        var desc = item.Description ?? "";
        // Line breaks become newlines before tags are stripped, so "Armor<br/>40" reads as two
        // lines instead of "Armor40".
        desc = Regex.Replace(desc, @"<br\s*/?>", "\n");
        // Each list item opens a new line with a bullet.
        desc = Regex.Replace(desc, @"<li[^>]*>", "\n• ");
        // Any remaining tag is removed while its inner text is kept.
        desc = Regex.Replace(desc, @"<[^>]+>", "");
        // Entities are decoded only after stripping, so an encoded "&lt;b&gt;" becomes the visible
        // text "<b>" rather than being removed as a tag.
        desc = System.Net.WebUtility.HtmlDecode(desc);
        // Runs of spaces or tabs left where tags were removed collapse into one space; newlines
        // are untouched.
        desc = Regex.Replace(desc, @"[ \t]+", " ");
        // Drops the space that would otherwise start each line after the collapse, then trims the
        // ends of the whole text.
        desc = Regex.Replace(desc, @"\n[ \t]+", "\n").Trim();

        ContentPanel.Children.Add(new TextBlock
        {
            Text = string.IsNullOrEmpty(desc) ? Loc.I.T.Builder.Item.NoDescription : desc,
            Foreground = new System.Windows.Media.SolidColorBrush(Color.FromRgb(180, 180, 200)),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 10)
        });


        // Craft
        if (item.From.Count > 0)
        {
            CraftPanel.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Builder.Item.Components,
                Foreground = new System.Windows.Media.SolidColorBrush(Color.FromRgb(124, 131, 253)),
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 8)
            });

            // WrapPanel lets the 56 px tiles flow onto further rows when there are many
            // components.
            var fromPanel = new WrapPanel();
            foreach (var fromId in item.From)
            {
                // Ids are resolved against DDragonItemService.Items; an id with no match gets no
                // tile at all.
                var fromItem = DDragonItemService.Items.FirstOrDefault(i => i.Id == fromId);
                if (fromItem == null) continue;

                // A StackPanel acts as the button: icon on top, cost below, with the hand cursor
                // marking it as clickable.
                var btn = new StackPanel { Width = 56, Margin = new Thickness(4), Cursor = Cursors.Hand };
                var img = new Image { Width = 48, Height = 48 };
                try
                {
                    var bmp = new System.Windows.Media.Imaging.BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = new Uri(fromItem.IconUrl);
                    bmp.DecodePixelWidth = 48;
                    bmp.EndInit();
                    img.Source = bmp;
                }
                catch { }
                btn.Children.Add(img);
                btn.Children.Add(new TextBlock
                {
                    Text = fromItem.Gold == 0 ? Loc.I.T.Common.Free : $"{fromItem.Gold}g",
                    Foreground = new System.Windows.Media.SolidColorBrush(Color.FromRgb(249, 168, 37)),
                    FontSize = 10,
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                });
                btn.ToolTip = fromItem.Name;
                // Keeps the matched item in a local variable for the click handler below to
                // capture.
                var capturedFrom = fromItem;
                // Clicking a tile moves to that item if _items already contains it, otherwise
                // appends it and moves there, so Prev can return to where the user was.
                btn.MouseLeftButtonDown += (s, e) =>
                {
                    // IndexOf relies on BuildItem equality; if no element compares equal, the else
                    // branch appends the item.
                    var existingIdx = _items.IndexOf(capturedFrom);
                    if (existingIdx >= 0)
                    { _currentIndex = existingIdx; DisplayItem(); }
                    else
                    {
                        // Building a new list instead of calling Add leaves the list passed to the
                        // constructor untouched.
                        _items = new List<BuildItem>(_items) { capturedFrom };
                        _currentIndex = _items.Count - 1;
                        DisplayItem();
                    }
                };
                fromPanel.Children.Add(btn);
            }
            CraftPanel.Children.Add(fromPanel);
        }

        // Same tile layout and click handling as the components section; the top margin of 8
        // separates it from the tiles above.
        if (item.Into.Count > 0)
        {
            CraftPanel.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Builder.Item.BuildsInto,
                Foreground = new System.Windows.Media.SolidColorBrush(Color.FromRgb(124, 131, 253)),
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 8, 0, 8)
            });

            var intoPanel = new WrapPanel();
            foreach (var intoId in item.Into)
            {
                // Upgrade ids with no entry in DDragonItemService.Items are skipped the same way.
                var intoItem = DDragonItemService.Items.FirstOrDefault(i => i.Id == intoId);
                if (intoItem == null) continue;

                var btn = new StackPanel { Width = 56, Margin = new Thickness(4), Cursor = Cursors.Hand };
                var img = new Image { Width = 48, Height = 48 };
                try
                {
                    var bmp = new System.Windows.Media.Imaging.BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = new Uri(intoItem.IconUrl);
                    bmp.DecodePixelWidth = 48;
                    bmp.EndInit();
                    img.Source = bmp;
                }
                catch { }
                btn.Children.Add(img);
                btn.Children.Add(new TextBlock
                {
                    Text = intoItem.Gold == 0 ? Loc.I.T.Common.Free : $"{intoItem.Gold}g",
                    Foreground = new System.Windows.Media.SolidColorBrush(Color.FromRgb(249, 168, 37)),
                    FontSize = 10,
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                });
                btn.ToolTip = intoItem.Name;
                var capturedInto = intoItem;
                // A click re-renders in place, so the whole tile row is replaced by the target
                // item's own upgrades.
                btn.MouseLeftButtonDown += (s, e) =>
                {
                    var existingIdx = _items.IndexOf(capturedInto);
                    if (existingIdx >= 0)
                    {
                        _currentIndex = existingIdx;
                        DisplayItem();
                    }
                    else
                    {
                        _items = new List<BuildItem>(_items) { capturedInto };
                        _currentIndex = _items.Count - 1;
                        DisplayItem();
                    }
                };
                intoPanel.Children.Add(btn);
            }
            CraftPanel.Children.Add(intoPanel);
        }
    }

    /// <summary>
    /// Does nothing on the first item; there is no wrap-around to the end.
    /// </summary>
    private void Prev_Click(object sender, RoutedEventArgs e)
    {
        if (_currentIndex > 0) { _currentIndex--; DisplayItem(); }
    }

    /// <summary>
    /// Stops at the last item, which may be one appended through a tile click.
    /// </summary>
    private void Next_Click(object sender, RoutedEventArgs e)
    {
        if (_currentIndex < _items.Count - 1) { _currentIndex++; DisplayItem(); }
    }
}
