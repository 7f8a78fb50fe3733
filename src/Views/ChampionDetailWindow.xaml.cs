using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>
/// Fiche d'un champion (ouverte depuis une carte de l'onglet Champions) : splash, profil,
/// stats niveau 1 avec croissance, histoire, sorts, skins et conseils (Data Dragon).
/// </summary>
public partial class ChampionDetailWindow : ILocalizable
{
    private readonly string _championId;
    private ChampionDetail? _detail;
    private Exception? _error;
    private bool _loaded;

    public ChampionDetailWindow(string championId, Window? owner)
    {
        InitializeComponent();
        if (owner != null) Owner = owner;
        _championId = championId;
        Loc.I.LanguageChanged += OnLanguageChanged;
        RelocalizeUi();
        Loaded += async (_, _) => await LoadAsync();
    }

    private void OnLanguageChanged(Lang lang) => RelocalizeUi();

    protected override void OnClosed(EventArgs e)
    {
        Loc.I.LanguageChanged -= OnLanguageChanged;
        base.OnClosed(e);
    }

    private async Task LoadAsync()
    {
        try
        {
            _detail = await ChampionService.GetChampionDetailAsync(_championId);
            _loaded = true;
            RelocalizeUi();
        }
        catch (Exception ex)
        {
            App.LogError("ChampionDetailWindow", ex);
            _detail = null;
            _error = ex;
            RelocalizeUi();
        }
    }

    /// <summary>Titre et contenu selon l'état : chargement, introuvable, erreur ou fiche.</summary>
    public void RelocalizeUi()
    {
        var T = Loc.I.T.Light.Champions;
        Title = _detail == null ? T.DetailTitle : string.Format(T.DetailTitleNamed, _detail.Name);
        if (_detail != null)
        {
            Render(_detail);
            return;
        }
        LoadingText.Text = _error != null ? string.Format(T.DetailError, _error.Message)
            : _loaded ? T.NotFound : T.DetailLoading;
        LoadingText.Visibility = Visibility.Visible;
        ContentScroll.Visibility = Visibility.Collapsed;
    }

    private void Render(ChampionDetail d)
    {
        var T = Loc.I.T.Light.Champions;
        var culture = Loc.I.Culture;
        ContentPanel.Children.Clear();

        // Splash + nom
        var splash = new Image { Source = Bitmap(d.SplashUrl, 680), Stretch = Stretch.UniformToFill, MaxHeight = 260 };
        ContentPanel.Children.Add(new Border { CornerRadius = new CornerRadius(10), ClipToBounds = true, Child = splash });
        ContentPanel.Children.Add(Text(d.Name, "TextBrush", 24, FontWeights.Bold, new Thickness(0, 12, 0, 0)));
        ContentPanel.Children.Add(Text(d.Title, "TextMutedBrush", 14, FontWeights.Normal, new Thickness(0, 2, 0, 0)));

        // Profil : jauges sur 10
        ContentPanel.Children.Add(SectionTitle(T.SectionProfile));
        ContentPanel.Children.Add(Gauge(T.GaugeAttack, d.Attack, Color.FromRgb(226, 75, 74)));
        ContentPanel.Children.Add(Gauge(T.Defense, d.Defense, Color.FromRgb(93, 202, 165)));
        ContentPanel.Children.Add(Gauge(T.GaugeMagic, d.Magic, Color.FromRgb(127, 119, 221)));
        ContentPanel.Children.Add(Gauge(T.DifficultyLabel, d.Difficulty, Color.FromRgb(239, 159, 39)));

        // Stats niveau 1 (+ croissance par niveau quand Data Dragon la donne)
        ContentPanel.Children.Add(SectionTitle(string.Format(T.StatsLevelOne, d.Partype)));
        var S = T.Stats;
        (string Key, string? Growth, string Label)[] stats =
        [
            ("hp", "hpperlevel", S.Health),
            ("mp", "mpperlevel", S.Resource),
            ("armor", "armorperlevel", S.Armor),
            ("spellblock", "spellblockperlevel", S.MagicResist),
            ("attackdamage", "attackdamageperlevel", S.AttackDamage),
            ("attackspeed", "attackspeedperlevel", S.AttackSpeed),
            ("movespeed", null, S.MoveSpeed),
            ("attackrange", null, S.AttackRange),
        ];
        foreach (var (key, growthKey, label) in stats)
        {
            if (!d.Stats.TryGetValue(key, out var value)) continue;
            var row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.Children.Add(Text(label, "TextMutedBrush", 12, FontWeights.Normal, new Thickness(0)));
            var valueText = Text(value.ToString("0.###", culture), "TextBrush", 12, FontWeights.SemiBold, new Thickness(0));
            Grid.SetColumn(valueText, 1);
            row.Children.Add(valueText);
            if (growthKey != null && d.Stats.TryGetValue(growthKey, out var growth) && growth != 0)
            {
                // attackspeedperlevel est un pourcentage chez Data Dragon.
                var g = growth.ToString("0.###", culture) + (key == "attackspeed" ? "%" : "");
                var growthText = Text(string.Format(T.PerLevel, g), "TextDimBrush", 11, FontWeights.Normal, new Thickness(0));
                Grid.SetColumn(growthText, 2);
                row.Children.Add(growthText);
            }
            ContentPanel.Children.Add(row);
        }

        // Histoire
        if (!string.IsNullOrWhiteSpace(d.Lore))
        {
            ContentPanel.Children.Add(SectionTitle(T.SectionLore));
            ContentPanel.Children.Add(Text(d.Lore, "TextMutedBrush", 12, FontWeights.Normal, new Thickness(0)));
        }

        // Sorts : passif puis Q, W, E, R
        if (d.Spells.Count > 0)
        {
            ContentPanel.Children.Add(SectionTitle(T.SectionSpells));
            foreach (var spell in d.Spells)
            {
                var row = new Grid { Margin = new Thickness(0, 0, 0, 12) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.Children.Add(new Image
                {
                    Source = Bitmap(spell.ImageUrl, 48),
                    Width = 48,
                    Height = 48,
                    Margin = new Thickness(0, 0, 12, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                });
                var body = new StackPanel();
                body.Children.Add(Text($"{spell.Slot} · {spell.Name}", "TextBrush", 13, FontWeights.SemiBold, new Thickness(0)));
                var meta = string.Join("   ", new[] { ("⏱ ", spell.Cooldown), ("◆ ", spell.Cost), ("↔ ", spell.Range) }
                    .Where(p => !string.IsNullOrEmpty(p.Item2)).Select(p => p.Item1 + p.Item2));
                if (meta.Length > 0)
                    body.Children.Add(Text(meta, "TextDimBrush", 11, FontWeights.Normal, new Thickness(0, 2, 0, 0)));
                body.Children.Add(Text(StripHtml(spell.Description), "TextMutedBrush", 12, FontWeights.Normal, new Thickness(0, 4, 0, 0)));
                Grid.SetColumn(body, 1);
                row.Children.Add(body);
                ContentPanel.Children.Add(row);
            }
        }

        // Skins
        if (d.Skins.Count > 0)
        {
            ContentPanel.Children.Add(SectionTitle(string.Format(T.SectionSkins, d.Skins.Count)));
            var gallery = new WrapPanel();
            foreach (var skin in d.Skins)
            {
                var card = new StackPanel { Width = 200, Margin = new Thickness(0, 0, 10, 10) };
                card.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(6),
                    ClipToBounds = true,
                    Height = 118,
                    Background = new SolidColorBrush(Color.FromRgb(26, 5, 53)),
                    Child = new Image { Source = Bitmap(skin.SplashUrl, 400), Stretch = Stretch.UniformToFill },
                });
                card.Children.Add(Text(skin.Name, "TextMutedBrush", 11, FontWeights.Normal, new Thickness(0, 4, 0, 0)));
                gallery.Children.Add(card);
            }
            ContentPanel.Children.Add(gallery);
        }

        // Conseils alliés / ennemis
        AddTips(T.AllyTips, d.AllyTips);
        AddTips(T.EnemyTips, d.EnemyTips);

        LoadingText.Visibility = Visibility.Collapsed;
        ContentScroll.Visibility = Visibility.Visible;
    }

    private void AddTips(string title, List<string> tips)
    {
        if (tips.Count == 0) return;
        ContentPanel.Children.Add(SectionTitle(title));
        foreach (var tip in tips)
            ContentPanel.Children.Add(Text("• " + StripHtml(tip), "TextMutedBrush", 12, FontWeights.Normal, new Thickness(0, 0, 0, 4)));
    }

    private Grid Gauge(string label, int value, Color color)
    {
        var v = Math.Clamp(value, 0, 10);
        var row = new Grid { Margin = new Thickness(0, 3, 0, 3) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
        row.Children.Add(Text(label, "TextMutedBrush", 12, FontWeights.Normal, new Thickness(0)));

        // Barre : part remplie (v*) et part vide ((10-v)*) dans une piste arrondie.
        var bar = new Grid { Height = 8, VerticalAlignment = VerticalAlignment.Center };
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(v, GridUnitType.Star) });
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10 - v, GridUnitType.Star) });
        bar.Children.Add(new Border { CornerRadius = new CornerRadius(4), Background = new SolidColorBrush(color) });
        var track = new Border
        {
            CornerRadius = new CornerRadius(4),
            Background = new SolidColorBrush(Color.FromArgb(24, 255, 255, 255)),
            Child = bar,
        };
        Grid.SetColumn(track, 1);
        row.Children.Add(track);

        var valueText = Text($"{v}/10", "TextBrush", 12, FontWeights.SemiBold, new Thickness(10, 0, 0, 0));
        Grid.SetColumn(valueText, 2);
        row.Children.Add(valueText);
        return row;
    }

    private TextBlock SectionTitle(string text)
        => Text(text, "AccentPurple", 15, FontWeights.Bold, new Thickness(0, 20, 0, 8));

    private TextBlock Text(string text, string brushKey, double size, FontWeight weight, Thickness margin) => new()
    {
        Text = text,
        Foreground = (Brush)FindResource(brushKey),
        FontSize = size,
        FontWeight = weight,
        FontFamily = new FontFamily("Segoe UI"),
        TextWrapping = TextWrapping.Wrap,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = margin,
    };

    private static BitmapImage? Bitmap(string url, int decodeWidth)
    {
        try
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(url);
            bmp.DecodePixelWidth = decodeWidth;
            bmp.EndInit();
            return bmp;
        }
        catch { return null; }
    }

    // Descriptions Data Dragon : HTML (<br>, balises de style) → texte brut.
    private static string StripHtml(string html)
    {
        var text = Regex.Replace(html ?? "", @"<br\s*/?>", "\n");
        text = Regex.Replace(text, @"<[^>]+>", "");
        text = System.Net.WebUtility.HtmlDecode(text);
        return Regex.Replace(text, @"[ \t]+", " ").Trim();
    }
}
