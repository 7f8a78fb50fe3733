using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>
/// Éditeur d'un build : catalogue DDragon (recherche + filtres de stats) à gauche,
/// blocs d'objets à droite, remplis par glisser-déposer. Travaille sur une copie :
/// rien n'est enregistré avant « Sauver ».
/// </summary>
public partial class BuildEditorView : UserControl, IVolatileEdit
{
    // Filtre de stats → tags DDragon et clés de stats qui le satisfont.
    private static readonly (string Key, Func<BuilderFiltersDict, string> Label, string[] Tags, string[] Stats)[] StatFilters =
    {
        ("Ad",           f => f.Ad,           new[] { "Damage" },                         new[] { "FlatPhysicalDamageMod" }),
        ("Ap",           f => f.Ap,           new[] { "SpellDamage" },                    new[] { "FlatMagicDamageMod" }),
        ("Crit",         f => f.Crit,         new[] { "CriticalStrike" },                 new[] { "FlatCritChanceMod" }),
        ("AttackSpeed",  f => f.AttackSpeed,  new[] { "AttackSpeed" },                    new[] { "PercentAttackSpeedMod" }),
        ("OnHit",        f => f.OnHit,        new[] { "OnHit" },                          Array.Empty<string>()),
        ("ArmorPen",     f => f.ArmorPen,     new[] { "ArmorPenetration" },               new[] { "FlatArmorPenetrationMod", "PercentArmorPenetrationMod" }),
        ("Mana",         f => f.Mana,         new[] { "Mana" },                           new[] { "FlatMPPoolMod" }),
        ("ManaRegen",    f => f.ManaRegen,    new[] { "ManaRegen" },                      new[] { "FlatMPRegenMod" }),
        ("MagicPen",     f => f.MagicPen,     new[] { "MagicPenetration" },               new[] { "FlatMagicPenetrationMod", "PercentMagicPenetrationMod" }),
        ("Health",       f => f.Health,       new[] { "Health" },                         new[] { "FlatHPPoolMod" }),
        ("HealthRegen",  f => f.HealthRegen,  new[] { "HealthRegen" },                    new[] { "FlatHPRegenMod" }),
        ("Armor",        f => f.Armor,        new[] { "Armor" },                          new[] { "FlatArmorMod" }),
        ("MagicResist",  f => f.MagicResist,  new[] { "SpellBlock" },                     new[] { "FlatSpellBlockMod" }),
        ("AbilityHaste", f => f.AbilityHaste, new[] { "AbilityHaste", "CooldownReduction" }, Array.Empty<string>()),
        ("MoveSpeed",    f => f.MoveSpeed,    new[] { "Boots", "NonbootsMovement" },      new[] { "FlatMovementSpeedMod", "PercentMovementSpeedMod" }),
        ("LifeSteal",    f => f.LifeSteal,    new[] { "LifeSteal" },                      new[] { "PercentLifeStealMod" }),
        ("Omnivamp",     f => f.Omnivamp,     new[] { "SpellVamp" },                      new[] { "OmniVamp" }),
        ("Tenacity",     f => f.Tenacity,     new[] { "Tenacity" },                       new[] { "Tenacity" }),
        ("Heal",         f => f.Heal,         Array.Empty<string>(),                      new[] { "PercentHealingMod" }),
    };

    private sealed record DragPayload(BuildItem Item, BuildBlock? From);

    private readonly BuildTab? _parent;
    private readonly Action<ItemBuild?>? _onDone;
    private ItemBuild _build;
    private bool _isNew;
    private bool _dirty;
    private readonly bool _loading;
    private readonly HashSet<string> _filters = new();
    private List<BuildItem> _shown = new();
    private DragAdorner? _dragAdorner;

    public bool HasUnsavedWork => _dirty;

    /// <param name="build">Null = nouveau build, sinon build de « Mes builds » à modifier.</param>
    public BuildEditorView(BuildTab parent, ItemBuild? build) : this(build, null) => _parent = parent;

    /// <summary>Éditeur d'un build temporaire, hors « Mes builds » : valider rend le build
    /// à <paramref name="onDone"/>, annuler rend null.</summary>
    public BuildEditorView(ItemBuild? build, Action<ItemBuild?>? onDone)
    {
        InitializeComponent();
        _loading = true;
        _onDone = onDone;
        _isNew = build == null;
        _build = build == null ? new ItemBuild() : Clone(build);
        if (_build.Blocks.Count == 0)
            _build.Blocks.Add(new BuildBlock { Title = Loc.I.T.Builder.Editor.NewBlock });

        NameBox.Text = _build.Name;
        foreach (var name in ChampionService.Champions.Select(c => c.Name).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase))
            ChampionBox.Items.Add(name);
        ChampionBox.Text = _build.Champion;
        ChampionBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(Header_Changed));

        var t = Loc.I.T.Builder.Editor;
        SaveBtn.Content = onDone == null ? t.Save : t.TempConfirm;
        if (onDone != null)
        {
            BackBtn.Content = t.TempCancel;
            StatusText.Text = t.TempSubtitle;
        }

        BuildFilterButtons();
        RenderItems();
        RenderBlocks();
        RenderRunes();
        _loading = false;
    }

    private static ItemBuild Clone(ItemBuild build) =>
        JsonSerializer.Deserialize<ItemBuild>(JsonSerializer.Serialize(build))!;

    private void MarkDirty()
    {
        if (_loading) return;
        _dirty = true;
        StatusText.Text = _onDone == null ? "" : Loc.I.T.Builder.Editor.TempSubtitle;
    }

    private void ApplyHeader()
    {
        _build.Name = NameBox.Text.Trim();
        _build.Champion = (ChampionBox.Text ?? "").Trim();
    }

    // Le ComboBox recopie son texte à l'application de son modèle : seule une vraie différence compte.
    private void Header_Changed(object sender, TextChangedEventArgs e)
    {
        if (NameBox.Text.Trim() != _build.Name || (ChampionBox.Text ?? "").Trim() != _build.Champion) MarkDirty();
    }

    // ── Barre du haut ────────────────────────────────────────────────────

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        if (_onDone != null) _onDone(null);
        else _parent?.ShowList();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        ApplyHeader();
        if (_onDone != null)
        {
            _dirty = false;
            _onDone(_build);
            return;
        }

        if (_isNew)
        {
            // Dernier rang de son champion : deux builds d'un champion ne partagent pas un rang.
            _build.Priority = ItemBuildService.GetChampionGroup(_build).Count;
            ItemBuildService.Add(_build);
            _isNew = false;
        }
        else ItemBuildService.Update(_build);

        // La suite de l'édition se fait sur une nouvelle copie, pas sur le build enregistré.
        _build = Clone(_build);
        _dirty = false;
        RenderBlocks();
        StatusText.Text = Loc.I.T.Builder.Editor.Saved;
    }

    private void Runes_Click(object sender, RoutedEventArgs e)
    {
        ApplyHeader();
        var win = new RuneEditorWindow(_build.Name, _build.Runes) { Owner = Window.GetWindow(this) };
        if (win.ShowDialog() != true) return;
        _build.Runes = win.Cleared ? null : win.Result;
        MarkDirty();
        RenderRunes();
    }

    private void RenderRunes()
    {
        var t = Loc.I.T.Builder.Editor;
        RunesBtn.Content = _build.Runes != null ? t.RunesSet : t.Runes;
        RunesText.Text = _build.Runes != null ? t.RunesApplied : t.NoRunes;
    }

    private void Details_Click(object sender, RoutedEventArgs e)
    {
        ApplyHeader();
        new BuildDetailsWindow(_build) { Owner = Window.GetWindow(this) }.Show();
    }

    // ── Catalogue ────────────────────────────────────────────────────────

    private void BuildFilterButtons()
    {
        FiltersPanel.Children.Clear();
        foreach (var filter in StatFilters)
        {
            var btn = new Button
            {
                Content = filter.Label(Loc.I.T.Builder.Filters),
                Style = (Style)FindResource("CardBtn"),
                Padding = new Thickness(7, 2, 7, 2),
                FontSize = 11,
                Margin = new Thickness(0, 0, 4, 4)
            };
            void Paint() => btn.Background = new SolidColorBrush(_filters.Contains(filter.Key)
                ? Color.FromArgb(110, 124, 131, 253)
                : Color.FromArgb(50, 80, 80, 100));
            Paint();
            btn.Click += (s, e) =>
            {
                if (!_filters.Remove(filter.Key)) _filters.Add(filter.Key);
                Paint();
                RenderItems();
            };
            FiltersPanel.Children.Add(btn);
        }
    }

    private void ClearFilters_Click(object sender, RoutedEventArgs e)
    {
        _filters.Clear();
        SearchBox.Text = "";
        BuildFilterButtons();
        RenderItems();
    }

    private void Search_Changed(object sender, TextChangedEventArgs e)
    {
        SearchHint.Visibility = SearchBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        RenderItems();
    }

    private void RenderItems()
    {
        var active = StatFilters.Where(f => _filters.Contains(f.Key)).ToList();
        _shown = DDragonItemService.Search(SearchBox.Text.Trim())
            .Where(i => active.All(f => f.Tags.Any(i.Tags.Contains) || f.Stats.Any(i.Stats.ContainsKey)))
            .ToList();

        ItemsPanel.Children.Clear();
        for (int i = 0; i < _shown.Count; i++)
        {
            int index = i;
            var icon = ItemIcon(_shown[i], 40, 1);
            MakeDraggable(icon, _shown[i], null, () => OpenDetail(_shown, index));
            ItemsPanel.Children.Add(icon);
        }
    }

    private void OpenDetail(List<BuildItem> items, int index) =>
        new ItemDetailWindow(items, index, Window.GetWindow(this)).Show();

    private static FrameworkElement ItemIcon(BuildItem item, double size, int count)
    {
        var cell = new Grid
        {
            Width = size, Height = size,
            Margin = new Thickness(0, 0, 4, 4),
            Background = new SolidColorBrush(Color.FromRgb(15, 15, 35)),
            Cursor = Cursors.Hand,
            ToolTip = string.Format(Loc.I.T.Builder.Editor.ItemTooltip, item.Name, item.Gold)
        };
        try
        {
            cell.Children.Add(new Image { Source = new BitmapImage(new Uri(item.IconUrl)), Stretch = Stretch.UniformToFill });
        }
        catch { }
        if (count > 1)
        {
            cell.Children.Add(new TextBlock
            {
                Text = string.Format(Loc.I.T.Builder.Editor.ItemCount, count),
                Foreground = Brushes.White, FontSize = 11, FontWeight = FontWeights.Bold,
                Background = new SolidColorBrush(Color.FromArgb(160, 0, 0, 0)),
                Padding = new Thickness(2, 0, 2, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom
            });
        }
        return cell;
    }

    // ── Blocs ────────────────────────────────────────────────────────────

    private void AddBlock_Click(object sender, RoutedEventArgs e)
    {
        _build.Blocks.Add(new BuildBlock { Title = Loc.I.T.Builder.Editor.NewBlock });
        MarkDirty();
        RenderBlocks();
    }

    private void RenderBlocks()
    {
        BlocksPanel.Children.Clear();
        foreach (var block in _build.Blocks)
        {
            var title = new TextBox { Text = block.Title, FontWeight = FontWeights.Bold, VerticalContentAlignment = VerticalAlignment.Center };
            title.TextChanged += (s, e) => { block.Title = title.Text; MarkDirty(); };
            var remove = new Button
            {
                Content = "✕",
                Style = (Style)FindResource("CardBtn"),
                Background = new SolidColorBrush(Color.FromArgb(60, 229, 57, 53)),
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(6, 0, 0, 0)
            };
            remove.Click += (s, e) => { _build.Blocks.Remove(block); MarkDirty(); RenderBlocks(); };
            var header = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
            DockPanel.SetDock(remove, Dock.Right);
            header.Children.Add(remove);
            header.Children.Add(title);

            var items = new WrapPanel();
            for (int i = 0; i < block.Items.Count; i++)
            {
                var item = block.Items[i];
                int index = i;
                var icon = ItemIcon(item, 44, item.Count);
                MakeDraggable(icon, item, block, () => OpenDetail(
                    block.Items.Select(b => DDragonItemService.Items.FirstOrDefault(d => d.Id == b.Id) ?? b).ToList(), index));
                // Clic droit : un exemplaire de moins.
                icon.MouseRightButtonUp += (s, e) =>
                {
                    if (--item.Count <= 0) block.Items.Remove(item);
                    MarkDirty();
                    RenderBlocks();
                    e.Handled = true;
                };
                items.Children.Add(icon);
            }
            if (block.Items.Count == 0)
            {
                items.Children.Add(new TextBlock
                {
                    Text = Loc.I.T.Builder.Editor.DropItemsHere,
                    Foreground = new SolidColorBrush(Color.FromRgb(100, 100, 120)),
                    FontStyle = FontStyles.Italic,
                    Margin = new Thickness(4, 12, 4, 12)
                });
            }

            var zone = new Border
            {
                MinHeight = 56,
                Padding = new Thickness(6),
                CornerRadius = new CornerRadius(6),
                Background = new SolidColorBrush(Color.FromArgb(60, 15, 15, 35)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, 100, 100, 180)),
                BorderThickness = new Thickness(1),
                Child = items
            };
            zone.DragOver += (s, e) =>
            {
                e.Effects = e.Data.GetDataPresent(typeof(DragPayload)) ? DragDropEffects.Move : DragDropEffects.None;
                e.Handled = true;
            };
            zone.Drop += (s, e) => DropOnBlock(block, e);

            var body = new StackPanel();
            body.Children.Add(header);
            body.Children.Add(zone);
            BlocksPanel.Children.Add(new Border
            {
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(12, 10, 12, 10),
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush(Color.FromArgb(80, 40, 40, 80)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, 100, 100, 180)),
                BorderThickness = new Thickness(1),
                Child = body
            });
        }
    }

    private void DropOnBlock(BuildBlock target, DragEventArgs e)
    {
        e.Handled = true;
        if (e.Data.GetData(typeof(DragPayload)) is not DragPayload p || p.From == target) return;

        p.From?.Items.Remove(p.Item);
        var same = target.Items.FirstOrDefault(i => i.Id == p.Item.Id);
        if (same != null) same.Count += p.From != null ? p.Item.Count : 1;
        else target.Items.Add(p.From != null ? p.Item : new BuildItem
        {
            Id = p.Item.Id, Name = p.Item.Name, IconUrl = p.Item.IconUrl, Gold = p.Item.Gold,
            Tags = p.Item.Tags.ToList(), Stats = new Dictionary<string, double>(p.Item.Stats)
        });
        MarkDirty();
        RenderBlocks();
    }

    // ── Glisser-déposer ──────────────────────────────────────────────────

    private void MakeDraggable(FrameworkElement element, BuildItem item, BuildBlock? from, Action open)
    {
        Point? start = null;
        element.PreviewMouseLeftButtonDown += (s, e) => start = e.GetPosition(this);
        element.MouseLeftButtonUp += (s, e) =>
        {
            if (start == null) return;
            start = null;
            open();
        };
        element.MouseMove += (s, e) =>
        {
            if (start == null || e.LeftButton != MouseButtonState.Pressed) return;
            var delta = e.GetPosition(this) - start.Value;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            start = null;
            StartDrag(element, item, from);
        };
    }

    private void StartDrag(FrameworkElement source, BuildItem item, BuildBlock? from)
    {
        var layer = AdornerLayer.GetAdornerLayer(this);
        if (layer != null)
        {
            var visual = new Image { Width = 52, Height = 52, Opacity = 0.85, Stretch = Stretch.UniformToFill };
            try { visual.Source = new BitmapImage(new Uri(item.IconUrl)); } catch { }
            _dragAdorner = new DragAdorner(this, visual);
            layer.Add(_dragAdorner);
        }
        try
        {
            DragDrop.DoDragDrop(source, new DataObject(typeof(DragPayload), new DragPayload(item, from)),
                DragDropEffects.Move);
        }
        finally
        {
            if (_dragAdorner != null) layer?.Remove(_dragAdorner);
            _dragAdorner = null;
        }
    }

    private void Root_PreviewDragOver(object sender, DragEventArgs e)
    {
        var pos = e.GetPosition(this);
        _dragAdorner?.SetPosition(pos.X, pos.Y);
    }

    private void Root_DragOver(object sender, DragEventArgs e)
    {
        if (e.Handled) return;
        e.Effects = DragDropEffects.None;
        e.Handled = true;
    }

    // Un objet d'un bloc reposé sur le catalogue quitte le build.
    private void Catalogue_DragOver(object sender, DragEventArgs e)
    {
        e.Effects = e.Data.GetData(typeof(DragPayload)) is DragPayload { From: not null }
            ? DragDropEffects.Move : DragDropEffects.None;
        e.Handled = true;
    }

    private void Catalogue_Drop(object sender, DragEventArgs e)
    {
        e.Handled = true;
        if (e.Data.GetData(typeof(DragPayload)) is not DragPayload { From: { } from } p) return;
        from.Items.Remove(p.Item);
        MarkDirty();
        RenderBlocks();
    }
}
