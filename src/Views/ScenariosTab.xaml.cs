using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using static Logiciel_Assistant_LOL.Models.ScenarioDrawing;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>
/// Scénarios (play books d'équipe) de l'utilisateur connecté : la liste (créer, modifier, supprimer)
/// et l'éditeur (nom, phase, champions alliés et ennemis par rôle, tracés sur la map).
/// </summary>
public partial class ScenariosTab : UserControl, IVolatileEdit
{
    private const double MapSize = 512;
    private const double ZoneRadius = 40;
    private const string Select = "select";
    private static readonly string[] Roles = { "TOP", "JGL", "MID", "ADC", "SUP" };
    private static readonly string[] Phases = { "all", "early", "mid", "late" };

    // Tracé de chaque lane sur la map (relatif) : TOP longe les bords gauche et haut, BOT les bords bas et droit.
    private static readonly Dictionary<string, (double X, double Y)[]> LanePaths = new()
    {
        ["TOP"] = new[] { (0.08, 0.88), (0.08, 0.08), (0.88, 0.08) },
        ["MID"] = new[] { (0.14, 0.86), (0.86, 0.14) },
        ["BOT"] = new[] { (0.12, 0.92), (0.92, 0.92), (0.92, 0.12) },
    };

    private readonly Dictionary<string, Button> _toolButtons = new();
    private Scenario _editing = new();
    private bool _dirty;
    private string _tool = Select;
    private (double X, double Y)? _arrowStart;

    public bool HasUnsavedWork => EditorPanel.Visibility == Visibility.Visible && _dirty;

    public ScenariosTab()
    {
        InitializeComponent();
        var s = Loc.I.T.Strategy.Scenarios;
        NewBtn.Content = s.List.New;
        RefreshBtn.Content = s.List.Refresh;
        BackBtn.Content = s.Editor.Back;
        SaveBtn.Content = s.Editor.Save;
        NameLabel.Text = s.Editor.NameLabel;
        PhaseLabel.Text = s.Editor.PhaseLabel;
        TypeLabel.Text = s.Editor.TypeLabel;
        AlliesTitle.Text = s.Editor.AlliesTitle;
        EnemiesTitle.Text = s.Editor.EnemiesTitle;
        foreach (var label in new[] { s.Phases.All, s.Phases.Early, s.Phases.Mid, s.Phases.Late })
            PhaseBox.Items.Add(label);
        PhaseBox.SelectedIndex = 0;
        foreach (var (tool, label) in new[] { (Select, s.Tools.Select), (Ward, s.Tools.Ward), (Arrow, s.Tools.Arrow),
                                              (Zone, s.Tools.Zone), (Ping, s.Tools.Ping), (Lane, s.Tools.Lane) })
        {
            var button = new Button { Content = label, Margin = new Thickness(0, 0, 6, 6) };
            button.Click += (_, _) => SetTool(tool);
            _toolButtons[tool] = button;
            ToolsPanel.Children.Add(button);
        }
        var erase = new Button { Content = s.Tools.Erase, Style = (Style)FindResource("NeutralBtn"), Margin = new Thickness(0, 0, 6, 6) };
        erase.Click += EraseAll_Click;
        ToolsPanel.Children.Add(erase);
        SetTool(Select);

        // La map de l'onglet Sentiers de jungle, si elle est déjà en cache.
        var cached = JunglePathTab.CachedMapPath;
        CosmeticImageLoader.Load(MapImage, MapFallback, File.Exists(cached) ? cached : ScenarioService.MapImageUrl);

        Loaded += (_, _) =>
        {
            if (App.Auth != null) App.Auth.SessionChanged += OnSessionChanged;
            _ = LoadListAsync();
        };
        Unloaded += (_, _) => { if (App.Auth != null) App.Auth.SessionChanged -= OnSessionChanged; };
    }

    // ── Liste ──

    private void OnSessionChanged() => Dispatcher.InvokeAsync(() => _ = LoadListAsync());

    private void RefreshBtn_Click(object sender, RoutedEventArgs e) => _ = LoadListAsync();

    private void NewBtn_Click(object sender, RoutedEventArgs e) => OpenEditor(null);

    private async Task LoadListAsync()
    {
        var d = Loc.I.T.Strategy.Scenarios.List;
        if (ScenarioService.Instance is not { } svc || App.Auth?.IsLoggedIn != true)
        {
            ScenarioList.Children.Clear();
            ListTitle.Text = string.Format(d.Title, 0);
            ListMessage.Text = d.NeedLogin;
            return;
        }
        RefreshBtn.IsEnabled = false;
        var scenarios = await svc.GetScenariosAsync();
        RefreshBtn.IsEnabled = true;
        ScenarioList.Children.Clear();
        ListTitle.Text = string.Format(d.Title, scenarios.Count);
        ListMessage.Text = scenarios.Count == 0 ? d.Empty : "";
        foreach (var scenario in scenarios)
            ScenarioList.Children.Add(ScenarioCard(scenario));
    }

    private Border ScenarioCard(Scenario scenario)
    {
        var d = Loc.I.T.Strategy.Scenarios.List;
        string name = string.IsNullOrWhiteSpace(scenario.Name) ? d.Unnamed : scenario.Name;
        var delete = new Button { Content = "🗑", Style = (Style)FindResource("NeutralBtn"), Margin = new Thickness(8, 0, 0, 0) };
        delete.Click += async (_, _) =>
        {
            if (MessageBox.Show(string.Format(d.ConfirmDelete, name), Loc.I.T.Common.ConfirmTitle, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;
            delete.IsEnabled = false;
            await ScenarioService.Instance!.DeleteScenarioAsync(scenario.Id ?? "");
            await LoadListAsync();
        };
        var edit = new Button { Content = d.Edit, Style = (Style)FindResource("PrimaryBtn"), Margin = new Thickness(8, 0, 0, 0) };
        edit.Click += (_, _) => OpenEditor(scenario);
        DockPanel.SetDock(delete, Dock.Right);
        DockPanel.SetDock(edit, Dock.Right);

        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock
        {
            Text = name,
            Foreground = (Brush)FindResource("TextBrush"),
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
        });
        int count = scenario.Drawings.Count;
        text.Children.Add(new TextBlock
        {
            Text = string.Format(Loc.I.Plural(count, d.ElementCountOne, d.ElementCountOther), count),
            Foreground = (Brush)FindResource("TextMutedBrush"),
            FontSize = 11,
        });
        var row = new DockPanel();
        row.Children.Add(delete);
        row.Children.Add(edit);
        row.Children.Add(text);
        return new Border { Style = (Style)FindResource("BlockBorder"), Margin = new Thickness(0, 0, 0, 8), Child = row };
    }

    // ── Éditeur ──

    private void OpenEditor(Scenario? scenario)
    {
        // Copie de travail : « retour » abandonne les modifications.
        _editing = scenario == null ? new Scenario() : JsonSerializer.Deserialize<Scenario>(JsonSerializer.Serialize(scenario))!;
        NameBox.Text = _editing.Name;
        _dirty = false;
        SaveError.Visibility = Visibility.Collapsed;
        SetTool(Select);
        RefreshEditor();
        ListPanel.Visibility = Visibility.Collapsed;
        EditorPanel.Visibility = Visibility.Visible;
    }

    private void ShowList()
    {
        _dirty = false;
        EditorPanel.Visibility = Visibility.Collapsed;
        ListPanel.Visibility = Visibility.Visible;
    }

    private void BackBtn_Click(object sender, RoutedEventArgs e) => ShowList();

    private void NameBox_TextChanged(object sender, TextChangedEventArgs e) => _dirty = true;

    private void PhaseBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => RefreshEditor();

    private async void SaveBtn_Click(object sender, RoutedEventArgs e)
    {
        var d = Loc.I.T.Strategy.Scenarios.Editor;
        SaveError.Visibility = Visibility.Collapsed;
        if (ScenarioService.Instance is not { } svc || App.Auth?.IsLoggedIn != true)
        {
            ShowSaveError(d.NeedLoginSave);
            return;
        }
        _editing.Name = NameBox.Text.Trim();
        SaveBtn.IsEnabled = false;
        bool ok = _editing.Id == null
            ? await svc.CreateScenarioAsync(_editing) != null
            : await svc.UpdateScenarioAsync(_editing);
        SaveBtn.IsEnabled = true;
        if (!ok)
        {
            ShowSaveError(d.SaveFailed);
            return;
        }
        ShowList();
        await LoadListAsync();
    }

    private void ShowSaveError(string text)
    {
        SaveError.Text = text;
        SaveError.Visibility = Visibility.Visible;
    }

    private void Changed()
    {
        _dirty = true;
        RefreshEditor();
    }

    private void RefreshEditor()
    {
        FillSlots(AlliesPanel, enemy: false);
        FillSlots(EnemiesPanel, enemy: true);
        DrawMap();
        FillElements();
    }

    /// <summary>Tracés de la phase choisie (« toute la game » : tous) ; un tracé « toute la game » est de toutes les phases.</summary>
    private List<ScenarioDrawing> VisibleDrawings()
    {
        string phase = Phases[Math.Max(0, PhaseBox.SelectedIndex)];
        return _editing.Drawings.Where(d => phase == "all" || d.Phase == "all" || d.Phase == phase).ToList();
    }

    // ── Composition ──

    private void FillSlots(StackPanel panel, bool enemy)
    {
        var d = Loc.I.T.Strategy.Scenarios.Editor;
        panel.Children.Clear();
        foreach (var role in Roles)
        {
            var pick = _editing.Allies.FirstOrDefault(a => a.Enemy == enemy && a.Role == role);
            var slot = new Button
            {
                Content = $"{role}  ·  {(pick == null ? "+" : ChampionService.GetByName(pick.Champion)?.Name ?? pick.Champion)}",
                ToolTip = d.PickChampion,
                Style = (Style)FindResource("CardBtn"),
                HorizontalContentAlignment = HorizontalAlignment.Left,
            };
            slot.Click += (_, _) => PickChampion(role, enemy);
            var row = new DockPanel { Margin = new Thickness(0, 0, 0, 4) };
            if (pick != null)
            {
                var remove = new Button { Content = "✕", ToolTip = d.RemoveChampion, Style = (Style)FindResource("NeutralBtn"), Margin = new Thickness(4, 0, 0, 0) };
                remove.Click += (_, _) => { _editing.Allies.Remove(pick); Changed(); };
                DockPanel.SetDock(remove, Dock.Right);
                row.Children.Add(remove);
            }
            row.Children.Add(slot);
            panel.Children.Add(row);
        }
    }

    /// <summary>Choix d'un champion (recherche + liste de ChampionService) pour un rôle.</summary>
    private async void PickChampion(string role, bool enemy)
    {
        if (ChampionService.Champions.Count == 0) await ChampionService.LoadAsync();
        var search = new TextBox { Margin = new Thickness(0, 0, 0, 8) };
        var list = new ListBox
        {
            ItemsSource = ChampionService.Champions,
            DisplayMemberPath = nameof(ChampionData.Name),
            Background = (Brush)FindResource("PanelBrush"),
            Foreground = (Brush)FindResource("TextBrush"),
        };
        search.TextChanged += (_, _) => list.ItemsSource = ChampionService.Search(search.Text);
        DockPanel.SetDock(search, Dock.Top);
        var content = new DockPanel { Margin = new Thickness(12) };
        content.Children.Add(search);
        content.Children.Add(list);
        var window = new Window
        {
            Title = string.Format(Loc.I.T.Strategy.Scenarios.Editor.PickerTitle, role),
            Content = content,
            Width = 300,
            Height = 460,
            Owner = Window.GetWindow(this),
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Background = (Brush)FindResource("WindowBrush"),
        };
        window.Loaded += (_, _) => search.Focus();
        list.MouseDoubleClick += (_, _) => { if (list.SelectedItem != null) window.DialogResult = true; };
        list.KeyDown += (_, e) => { if (e.Key == Key.Enter && list.SelectedItem != null) window.DialogResult = true; };
        if (window.ShowDialog() != true || list.SelectedItem is not ChampionData champion) return;
        _editing.Allies.RemoveAll(a => a.Enemy == enemy && a.Role == role);
        _editing.Allies.Add(new ScenarioAlly { Role = role, Champion = champion.Id, Enemy = enemy });
        Changed();
    }

    // ── Outils et map ──

    private void SetTool(string tool)
    {
        _tool = tool;
        _arrowStart = null;
        foreach (var (key, button) in _toolButtons)
            button.Style = (Style)FindResource(key == tool ? "PrimaryBtn" : "NeutralBtn");
        var variants = tool == Ward ? new[] { "yellow", "control", "blue" }
            : tool == Ping ? new[] { "danger", "help", "fight" }
            : Array.Empty<string>();
        TypeBox.Items.Clear();
        foreach (var variant in variants)
            TypeBox.Items.Add(new ComboBoxItem { Content = VariantLabel(variant), Tag = variant });
        TypeBox.SelectedIndex = 0;
        TypePanel.Visibility = variants.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        UpdateHint();
        DrawMap();
    }

    private void UpdateHint()
    {
        var h = Loc.I.T.Strategy.Scenarios.Hints;
        HintText.Text = _tool switch
        {
            Ward => h.Ward,
            Arrow => _arrowStart == null ? h.ArrowStart : h.ArrowEnd,
            Zone => h.Zone,
            Ping => h.Ping,
            Lane => h.Lane,
            _ => h.None,
        };
    }

    private void EraseAll_Click(object sender, RoutedEventArgs e)
    {
        if (_editing.Drawings.Count == 0
            || MessageBox.Show(Loc.I.T.Strategy.Scenarios.Editor.EraseConfirm, Loc.I.T.Common.ConfirmTitle, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            return;
        _editing.Drawings.Clear();
        _arrowStart = null;
        UpdateHint();
        Changed();
    }

    private void MapCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (_tool == Select) return;
        var p = e.GetPosition(MapCanvas);
        double x = Math.Clamp(p.X / MapSize, 0, 1), y = Math.Clamp(p.Y / MapSize, 0, 1);
        var drawing = new ScenarioDrawing { Type = _tool, X = x, Y = y, Phase = Phases[Math.Max(0, PhaseBox.SelectedIndex)] };
        switch (_tool)
        {
            case Arrow when _arrowStart == null:
                _arrowStart = (x, y);
                UpdateHint();
                DrawMap();
                return;
            case Arrow:
                (drawing.X, drawing.Y) = _arrowStart.Value;
                (drawing.X2, drawing.Y2) = (x, y);
                _arrowStart = null;
                UpdateHint();
                break;
            case Ward or Ping:
                drawing.Variant = (TypeBox.SelectedItem as ComboBoxItem)?.Tag as string;
                break;
            case Lane:
                drawing.Variant = LaneAt(x, y);
                break;
        }
        _editing.Drawings.Add(drawing);
        Changed();
    }

    /// <summary>Lane la plus proche d'un point : TOP le long des bords gauche et haut, BOT des bords bas et droit, MID la diagonale.</summary>
    private static string LaneAt(double x, double y)
    {
        double top = Math.Min(x, y), bot = Math.Min(1 - x, 1 - y), mid = Math.Abs(x + y - 1) / Math.Sqrt(2);
        return mid <= top && mid <= bot ? "MID" : top <= bot ? "TOP" : "BOT";
    }

    private void DrawMap()
    {
        MapCanvas.Children.Clear();
        foreach (var d in VisibleDrawings())
        {
            double x = d.X * MapSize, y = d.Y * MapSize;
            switch (d.Type)
            {
                case Ward:
                    Place(new Ellipse
                    {
                        Width = 14, Height = 14, Stroke = Brushes.Black,
                        Fill = Hex(d.Variant switch { "control" => "#E84057", "blue" => "#4A90D9", _ => "#F4E342" }),
                    }, x - 7, y - 7);
                    break;
                case Zone:
                    Place(new Ellipse
                    {
                        Width = 2 * ZoneRadius, Height = 2 * ZoneRadius, Stroke = Hex("#FFBE3E"), StrokeThickness = 2, Fill = Hex("#33FFBE3E"),
                    }, x - ZoneRadius, y - ZoneRadius);
                    break;
                case Ping:
                    Place(new Border
                    {
                        Background = Hex(d.Variant switch { "help" => "#4A90D9", "fight" => "#FFBE3E", _ => "#E53935" }),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(4, 1, 4, 1),
                        Child = new TextBlock { Text = VariantLabel(d.Variant), Foreground = Brushes.White, FontSize = 11, FontWeight = FontWeights.Bold },
                    }, x - 20, y - 10);
                    break;
                case Arrow when d.X2 is double x2 && d.Y2 is double y2:
                    DrawArrow(x, y, x2 * MapSize, y2 * MapSize);
                    break;
                case Lane when d.Variant != null && LanePaths.TryGetValue(d.Variant, out var path):
                    MapCanvas.Children.Add(new Polyline
                    {
                        Points = new PointCollection(path.Select(pt => new Point(pt.X * MapSize, pt.Y * MapSize))),
                        Stroke = Hex("#804CAF50"), StrokeThickness = 16, StrokeLineJoin = PenLineJoin.Round,
                    });
                    break;
            }
        }
        if (_arrowStart is { } start)
            Place(new Ellipse { Width = 10, Height = 10, Fill = Hex("#FFBE3E") }, start.X * MapSize - 5, start.Y * MapSize - 5);
    }

    private void DrawArrow(double x1, double y1, double x2, double y2)
    {
        var brush = Hex("#FFBE3E");
        double angle = Math.Atan2(y2 - y1, x2 - x1);
        MapCanvas.Children.Add(new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = brush, StrokeThickness = 3 });
        MapCanvas.Children.Add(new Polyline
        {
            Points = new PointCollection
            {
                new Point(x2 - 14 * Math.Cos(angle - 0.4), y2 - 14 * Math.Sin(angle - 0.4)),
                new Point(x2, y2),
                new Point(x2 - 14 * Math.Cos(angle + 0.4), y2 - 14 * Math.Sin(angle + 0.4)),
            },
            Stroke = brush,
            StrokeThickness = 3,
        });
    }

    private void Place(FrameworkElement element, double left, double top)
    {
        Canvas.SetLeft(element, left);
        Canvas.SetTop(element, top);
        MapCanvas.Children.Add(element);
    }

    private static SolidColorBrush Hex(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    // ── Liste des éléments ──

    private void FillElements()
    {
        var d = Loc.I.T.Strategy.Scenarios.Editor;
        var visible = VisibleDrawings();
        ElementsTitle.Text = string.Format(d.ElementsTitle, visible.Count);
        ElementsPanel.Children.Clear();
        if (visible.Count == 0)
            ElementsPanel.Children.Add(new TextBlock
            {
                Text = d.ElementsEmpty,
                Foreground = (Brush)FindResource("TextMutedBrush"),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
            });
        foreach (var drawing in visible)
        {
            var remove = new Button { Content = "✕", Style = (Style)FindResource("NeutralBtn"), Padding = new Thickness(6, 2, 6, 2) };
            remove.Click += (_, _) => { _editing.Drawings.Remove(drawing); Changed(); };
            DockPanel.SetDock(remove, Dock.Right);
            var row = new DockPanel { Margin = new Thickness(0, 0, 0, 4) };
            row.Children.Add(remove);
            row.Children.Add(new TextBlock
            {
                Text = ElementLabel(drawing),
                Foreground = (Brush)FindResource("TextBrush"),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
            });
            ElementsPanel.Children.Add(row);
        }
    }

    private static string ElementLabel(ScenarioDrawing drawing)
    {
        var d = Loc.I.T.Strategy.Scenarios.Editor;
        return drawing.Type switch
        {
            Ward => string.Format(d.ElementWard, VariantLabel(drawing.Variant)),
            Arrow => d.ElementArrow,
            Zone => d.ElementZone,
            Ping => string.Format(d.ElementPing, VariantLabel(drawing.Variant)),
            Lane => string.Format(d.ElementLane, drawing.Variant),
            _ => drawing.Type,
        };
    }

    private static string VariantLabel(string? variant)
    {
        var s = Loc.I.T.Strategy.Scenarios;
        return variant switch
        {
            "yellow" => s.WardTypes.Yellow,
            "control" => s.WardTypes.Control,
            "blue" => s.WardTypes.Blue,
            "danger" => s.PingTypes.Danger,
            "help" => s.PingTypes.Help,
            "fight" => s.PingTypes.Fight,
            _ => variant ?? "",
        };
    }
}
