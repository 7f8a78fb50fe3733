/*
 * Shows every champion as a clickable card in a grid, with a search box, class toggles, a
 * difficulty filter and a sort order above it. Loading goes through a TabLoader that runs
 * LoadCoreAsync. Once ChampionService has data, the filter bar is built and ApplyFilters renders
 * the grid. Each filter control writes its own field (_query, _activeTags, _diff, _sort) and then
 * calls ApplyFilters, which rebuilds all cards from _all using the current value of all four
 * fields, so the order in which filters are changed does not matter. Each card loads its portrait
 * over a two-letter placeholder and opens a ChampionDetailWindow when clicked.
 */
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>
/// Onglet Champions — grille de toutes les fiches avec recherche,
/// filtre par classe et tri.
/// </summary>
public partial class ChampionsTab : UserControl
{
    /// <summary>
    /// Created in the constructor. It drives LoadCoreAsync and the retry button.
    /// </summary>
    private readonly TabLoader _loader;

    /// <summary>
    /// The full unfiltered list taken from ChampionService. It stays empty until a load succeeds,
    /// and ApplyFilters always starts from it.
    /// </summary>
    private List<ChampionData> _all = new();
    private string _query = "";
    /// <summary>
    /// A champion matches if any one of its tags is in this set, so an empty set means no class
    /// filter at all.
    /// </summary>
    private readonly HashSet<string> _activeTags = new(); // OR semantics
    /// <summary>
    /// The default values here and in _sort must match option keys in BuildFilterBar, because
    /// MakeCombo uses them to preselect the combo entry.
    /// </summary>
    private string _diff = "all";                          // all | easy | medium | hard
    private string _sort = "alpha";                        // alpha | diff-asc | diff-desc

    public ChampionsTab()
    {
        InitializeComponent();
        // The render callback routes loading state and errors to the shared LoadingText, RetryBtn
        // and RootPanel, using the localized loading text.
        _loader = new TabLoader(
            this,
            LoadCoreAsync,
            (p, ex) => TabLoaderUi.RenderStandard(p, ex, LoadingText, RetryBtn, RootPanel, Loc.I.T.Light.Champions.Loading),
            false,
            null);
    }

    /// <summary>
    /// Hands the retry back to the TabLoader instead of calling LoadCoreAsync directly.
    /// </summary>
    private void RetryBtn_Click(object sender, RoutedEventArgs e) => _loader.Reload();

    private async Task LoadCoreAsync(CancellationToken ct)
    {
        // WaitAsync lets the token abandon the wait. The service load itself keeps running.
        await ChampionService.LoadAsync().WaitAsync(ct);
        _all = ChampionService.Champions;

        // An empty result is treated as a load failure: the error text and retry button are shown,
        // and the filter bar and grid are never built.
        if (_all.Count == 0)
        {
            LoadingText.Text = Loc.I.T.Light.Champions.LoadError;
            LoadingText.Visibility = Visibility.Visible;
            RootPanel.Visibility = Visibility.Collapsed;
            RetryBtn.Visibility = Visibility.Visible;
            return;
        }

        // The bar must exist before ApplyFilters runs, because its combos read _diff and _sort for
        // their initial selection.
        BuildFilterBar();
        ApplyFilters();
        LoadingText.Visibility = Visibility.Collapsed;
        RootPanel.Visibility = Visibility.Visible;
    }

    // 6 classes, ordre DDragon.
    private static readonly (string Key, string Label, Color Color)[] Tags =
    [
        ("Fighter",  "Combattant", Color.FromRgb(226, 75, 74)),
        ("Tank",     "Tank",       Color.FromRgb(93, 202, 165)),
        ("Mage",     "Mage",       Color.FromRgb(127, 119, 221)),
        ("Assassin", "Assassin",   Color.FromRgb(168, 85, 247)),
        ("Marksman", "Tireur",     Color.FromRgb(239, 159, 39)),
        ("Support",  "Support",    Color.FromRgb(58, 138, 201)),
    ];

    private void BuildFilterBar()
    {
        var root = new StackPanel();

        // Recherche plein-texte
        var search = new TextBox
        {
            Padding         = new Thickness(8, 6, 8, 6),
            FontSize        = 14,
            FontFamily      = new FontFamily("Segoe UI"),
            Background      = new SolidColorBrush(Color.FromArgb(0x4D, 0, 0, 0)),
            Foreground      = (Brush)FindResource("TextBrush"),
            BorderBrush     = new SolidColorBrush(Color.FromArgb(0x4D, 0x7F, 0x77, 0xDD)),
            BorderThickness = new Thickness(1),
            CaretBrush      = (Brush)FindResource("TextBrush"),
        };
        // Every keystroke stores the raw text and re-renders the grid. Trimming and normalizing
        // happen later, in ApplyFilters.
        search.TextChanged += (_, _) => { _query = search.Text; ApplyFilters(); };
        root.Children.Add(WithPlaceholderHint(search, Loc.I.T.Light.Champions.SearchPlaceholder));

        // Toggles classe
        var classRow = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
        classRow.Children.Add(MakeLabel("CLASSE"));
        // Toggles appear in the order of the Tags array. The key used for filtering is the class
        // key, not the displayed French label.
        foreach (var (key, label, color) in Tags)
        {
            var btn = MakeToggle(label, color);
            // These handlers are added after MakeToggle's own restyling handlers, so a click both
            // recolors the button and updates the filter set.
            btn.Checked   += (_, _) => { _activeTags.Add(key);    ApplyFilters(); };
            btn.Unchecked += (_, _) => { _activeTags.Remove(key); ApplyFilters(); };
            classRow.Children.Add(btn);
        }
        root.Children.Add(classRow);

        // Difficulté + tri
        var diffRow = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
        diffRow.Children.Add(MakeLabel(Loc.I.T.Light.Champions.DifficultyLabel));
        // The buckets cover 1-3, 4-7 and 8-10. ApplyFilters applies the same bounds.
        diffRow.Children.Add(MakeCombo(new[]
        {
            ("all",    "Toutes"),
            ("easy",   "Facile (1-3)"),
            ("medium", "Moyenne (4-7)"),
            ("hard",   "Difficile (8-10)"),
        }, _diff, v => { _diff = v; ApplyFilters(); }));

        diffRow.Children.Add(new TextBlock
        {
            Text  = Loc.I.T.Light.Champions.SortBy,
            Margin = new Thickness(18, 0, 6, 0),
            Foreground = (Brush)FindResource("TextDimBrush"),
            FontSize = 11,
            FontFamily = new FontFamily("Segoe UI"),
            VerticalAlignment = VerticalAlignment.Center,
        });
        diffRow.Children.Add(MakeCombo(new[]
        {
            ("alpha",     "Nom (A-Z)"),
            ("diff-asc",  Loc.I.T.Light.Champions.SortDifficultyAsc),
            ("diff-desc", Loc.I.T.Light.Champions.SortDifficultyDesc),
        }, _sort, v => { _sort = v; ApplyFilters(); }));
        root.Children.Add(diffRow);

        FilterHost.Child = root;
    }

    /// <summary>
    /// Builds a lazy LINQ chain (search, then class, then difficulty, then sort) and runs it only
    /// once, at ToList.
    /// </summary>
    private void ApplyFilters()
    {
        IEnumerable<ChampionData> filtered = _all;

        // 1) Recherche — accent-insensitive FR (normalisation NFD).
        if (!string.IsNullOrWhiteSpace(_query))
        {
            // Both the query and each name go through NormalizeText. For example, a typed "eva"
            // matches a name "Éva", because both become "eva" before the ordinal Contains check.
            string needle = NormalizeText(_query.Trim());
            filtered = filtered.Where(c => NormalizeText(c.Name).Contains(needle));
        }

        // 2) Classes — semantics OR (un champion match si +1 de ses tags matche).
        if (_activeTags.Count > 0)
            filtered = filtered.Where(c => c.Tags.Any(t => _activeTags.Contains(t)));

        // 3) Difficulté — buckets : Facile/Moyenne/Difficile
        filtered = _diff switch
        {
            "easy"   => filtered.Where(c => c.Difficulty <= 3),
            "medium" => filtered.Where(c => c.Difficulty >= 4 && c.Difficulty <= 7),
            "hard"   => filtered.Where(c => c.Difficulty >= 8),
            _        => filtered,
        };

        // 4) Tri
        filtered = _sort switch
        {
            "diff-asc"  => filtered.OrderBy(c => c.Difficulty).ThenBy(c => c.Name, StringComparer.CurrentCulture),
            "diff-desc" => filtered.OrderByDescending(c => c.Difficulty).ThenBy(c => c.Name, StringComparer.CurrentCulture),
            _           => filtered.OrderBy(c => c.Name, StringComparer.CurrentCulture),
        };

        // The list is materialized once, so the count below does not run the filters a second
        // time.
        var list = filtered.ToList();
        // All cards are discarded and rebuilt on every filter change, which also restarts their
        // image loads.
        GridPanel.Children.Clear();
        foreach (var champ in list)
            GridPanel.Children.Add(BuildCard(champ));

        var T = Loc.I.T.Light.Champions;
        // When the filters keep every champion, even with filters active, the plain plural total
        // is shown. Otherwise the text gives shown and total counts.
        CountText.Text = list.Count == _all.Count
            ? string.Format(Loc.I.Plural(_all.Count, T.CountOne, T.CountOther), _all.Count)
            : string.Format(T.CountFiltered, list.Count, _all.Count);
    }

    /// <summary>
    /// Builds a fixed-width 112 card: a 96-high portrait, the name, up to two class dots and a
    /// difficulty badge.
    /// </summary>
    private Border BuildCard(ChampionData champ)
    {
        var card = new Border
        {
            Width           = 112,
            Margin          = new Thickness(0, 0, 10, 10),
            CornerRadius    = new CornerRadius(8),
            Background      = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255)),
            BorderBrush     = new SolidColorBrush(Color.FromArgb(24, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            ClipToBounds    = true,
            Cursor          = System.Windows.Input.Cursors.Hand,
        };

        var panel = new StackPanel();

        // Portrait — placeholder au cas où l'image CDN ne charge pas
        var iconHost = new Border
        {
            Height = 96,
            Background = new SolidColorBrush(Color.FromRgb(26, 5, 53)),
        };

        var img = new Image { Stretch = Stretch.UniformToFill };
        // The first two characters of the name, or the whole name if it is shorter. This stays
        // visible when the portrait cannot load.
        var initialPh = new TextBlock
        {
            Text = champ.Name.Length >= 2 ? champ.Name[..2] : champ.Name,
            Foreground = new SolidColorBrush(Color.FromRgb(143, 166, 196)),
            FontSize = 16,
            FontFamily = new FontFamily("Segoe UI"),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };

        var iconGrid = new Grid();
        iconGrid.Children.Add(initialPh);
        // Added after the placeholder so the image draws on top of it inside the same Grid cell.
        iconGrid.Children.Add(img);
        iconHost.Child = iconGrid;

        // Async image load
        LoadImageAsync(img, initialPh, champ.IconUrl);

        panel.Children.Add(iconHost);
        panel.Children.Add(new TextBlock
        {
            Text = champ.Name,
            Foreground = (Brush)FindResource("TextBrush"),
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            FontFamily = new FontFamily("Segoe UI"),
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(8, 6, 8, 0),
        });

        // Pastilles de classe + difficulté — layout Grid pour pousser la difficulté à droite.
        var rankRow = new Grid { Margin = new Thickness(8, 2, 8, 8) };
        // The star column takes the remaining width, pushing the auto-sized difficulty badge to
        // the right edge.
        rankRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        rankRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var tagsBar = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Only the first two tags get a dot, so cards keep the same width.
        foreach (string t in champ.Tags.Take(2))
        {
            // For an unknown tag, FirstOrDefault returns the default tuple, whose Color is
            // default. The next line turns that into gray.
            var c = Tags.FirstOrDefault(x => x.Key == t).Color;
            if (c == default) c = Color.FromRgb(0x88, 0x88, 0x88);
            tagsBar.Children.Add(new Ellipse
            {
                Width = 6,
                Height = 6,
                Fill = new SolidColorBrush(c),
                Margin = new Thickness(0, 0, 3, 0),
                VerticalAlignment = VerticalAlignment.Center,
            });
        }
        Grid.SetColumn(tagsBar, 0);
        rankRow.Children.Add(tagsBar);

        var diffText = new TextBlock
        {
            Text = string.Format(Loc.I.T.Light.Champions.DifficultyBadge, champ.Difficulty),
            Foreground = (Brush)FindResource("TextDimBrush"),
            FontSize = 9,
            FontFamily = new FontFamily("Segoe UI"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(diffText, 1);
        rankRow.Children.Add(diffText);

        panel.Children.Add(rankRow);

        card.Child = panel;

        card.MouseLeftButtonUp += (_, _) =>
        {
            // Passes the owning window so the detail window is tied to it. A new window opens on
            // each click.
            new ChampionDetailWindow(champ.Id, Window.GetWindow(this)).Show();
        };

        return card;
    }

    private TextBlock MakeLabel(string text) => new()
    {
        Text = text,
        Margin = new Thickness(0, 0, 8, 0),
        Foreground = (Brush)FindResource("TextDimBrush"),
        FontSize = 11,
        FontFamily = new FontFamily("Segoe UI"),
        VerticalAlignment = VerticalAlignment.Center,
    };

    /// <summary>
    /// Builds a class toggle whose checked state tints its background with the class color at 0x33
    /// alpha and uses the full color for the border. Unchecking restores the neutral look.
    /// </summary>
    private ToggleButton MakeToggle(string label, Color color)
    {
        var btn = new ToggleButton
        {
            Content = label,
            Margin = new Thickness(0, 0, 6, 0),
            Padding = new Thickness(10, 4, 10, 4),
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            FontFamily = new FontFamily("Segoe UI"),
            Foreground = (Brush)FindResource("TextMutedBrush"),
            Background = new SolidColorBrush(Color.FromArgb(0x0D, 255, 255, 255)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x18, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            Cursor = System.Windows.Input.Cursors.Hand,
            Tag = color,
        };

        btn.Checked += (_, _) =>
        {
            btn.Background  = new SolidColorBrush(Color.FromArgb(0x33, color.R, color.G, color.B));
            btn.BorderBrush = new SolidColorBrush(color);
            btn.Foreground  = (Brush)FindResource("TextBrush");
        };
        btn.Unchecked += (_, _) =>
        {
            btn.Background  = new SolidColorBrush(Color.FromArgb(0x0D, 255, 255, 255));
            btn.BorderBrush = new SolidColorBrush(Color.FromArgb(0x18, 255, 255, 255));
            btn.Foreground  = (Brush)FindResource("TextMutedBrush");
        };

        return btn;
    }

    private ComboBox MakeCombo((string Key, string Label)[] options, string selected, Action<string> onChange)
    {
        var combo = new ComboBox
        {
            MinWidth = 130,
            Margin = new Thickness(0, 0, 0, 0),
            FontSize = 12,
            FontFamily = new FontFamily("Segoe UI"),
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        foreach (var (key, label) in options)
            combo.Items.Add(new ComboBoxItem { Content = label, Tag = key });
        // FindIndex returns -1 for an unknown key, and Math.Max turns that into the first option.
        // The selection is set before SelectionChanged is subscribed, so the preselection does not
        // call onChange.
        combo.SelectedIndex = Math.Max(0, Array.FindIndex(options, o => o.Key == selected));
        combo.SelectionChanged += (_, _) =>
        {
            // The callback receives the option key stored in Tag, never the displayed label.
            if (combo.SelectedItem is ComboBoxItem { Tag: string key }) onChange(key);
        };
        return combo;
    }

    /// <summary>Affiche un placeholder grisé dans le TextBox (style input HTML).</summary>
    private Grid WithPlaceholderHint(TextBox box, string hint)
    {
        var grid = new Grid();
        grid.Children.Add(box);
        var ph = new TextBlock
        {
            Text = hint,
            IsHitTestVisible = false,
            Foreground = (Brush)FindResource("TextDimBrush"),
            FontSize = 13,
            FontFamily = new FontFamily("Segoe UI"),
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The hint starts visible because the box is empty, and it hides as soon as any text is
        // typed.
        box.TextChanged += (_, _) => ph.Visibility = string.IsNullOrEmpty(box.Text) ? Visibility.Visible : Visibility.Collapsed;
        grid.Children.Add(ph);
        return grid;
    }

    /// <summary>
    /// Starts loading a remote bitmap into the image and shows the fallback element whenever the
    /// load fails, either right away or later.
    /// </summary>
    internal static void LoadImageAsync(Image imgControl, UIElement fallback, string url)
    {
        try
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            // new Uri throws on a null or malformed URL. The catch block below then shows the
            // fallback.
            bmp.UriSource = new Uri(url);
            bmp.CreateOptions = BitmapCreateOptions.None;
            bmp.EndInit();
            // A failed download raises this later on the bitmap, after the image has already been
            // made visible, so the handler swaps the image back to the fallback.
            bmp.DownloadFailed += (_, _) =>
            {
                imgControl.Visibility = Visibility.Collapsed;
                fallback.Visibility   = Visibility.Visible;
            };
            imgControl.ImageFailed += (_, _) =>
            {
                imgControl.Visibility = Visibility.Collapsed;
                fallback.Visibility   = Visibility.Visible;
            };
            // The image is shown optimistically. Only the failure handlers bring the placeholder
            // back.
            imgControl.Source = bmp;
            imgControl.Visibility = Visibility.Visible;
            fallback.Visibility   = Visibility.Collapsed;
        }
        catch
        {
            imgControl.Visibility = Visibility.Collapsed;
            fallback.Visibility   = Visibility.Visible;
        }
    }

    // Normalisation : lowercase + strip diacritiques via NFD + filtre Mn.
    private static string NormalizeText(string s)
    {
        // FormD splits accented letters into a base letter plus combining marks, for example "é"
        // into "e" and an acute accent. The loop below then drops those marks.
        string formD = s.ToLowerInvariant().Normalize(NormalizationForm.FormD);
        // The capacity is the decomposed length, which is an upper bound on the result's length.
        var sb = new StringBuilder(formD.Length);
        foreach (char c in formD)
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                sb.Append(c);
        return sb.ToString();
    }
}
