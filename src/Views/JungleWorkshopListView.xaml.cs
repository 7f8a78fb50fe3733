/*
 * Shows the shared jungle paths held by JungleWorkshopService as a list of cards, narrowed by a
 * search box and champion and side filters and ordered by a sort box. The constructor fills the
 * champion filter from the loaded paths and then builds the cards. RefreshPaths always rebuilds
 * every card from scratch: it runs ApplyFilters over the service's list, then CreateCard for each
 * match. Each card asks the service whether its path is already saved. Its save button writes
 * through the service and then rebuilds the list, so the new card shows the saved state. The
 * refresh button hands reloading to the owning tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

public partial class JungleWorkshopListView : UserControl
{
    /// <summary>
    /// Owning tab; only Refresh_Click uses it, to reload the workshop data.
    /// </summary>
    private readonly JungleWorkshopTab _parent;

    /// <summary>
    /// InitializeComponent must run first so the named controls exist. The champion filter is
    /// filled before RefreshPaths so that ApplyFilters finds the "all" entry selected and shows
    /// every path at first.
    /// </summary>
    public JungleWorkshopListView(JungleWorkshopTab parent)
    {
        InitializeComponent();
        _parent = parent;

        PopulateChampionFilter();
        RefreshPaths();
    }

    private void PopulateChampionFilter()
    {
        // Clearing first keeps a second call from adding the entries twice.
        ChampionFilter.Items.Clear();
        // The empty Tag means "no champion filter", because ApplyFilters ignores tags of length 0.
        var all = new ComboBoxItem { Content = Loc.I.T.Strategy.Workshop.Shared.AllChampions, Tag = "", IsSelected = true };
        ChampionFilter.Items.Add(all);
        // Blank champion names are skipped. Distinct is case-sensitive, so "Lee Sin" and "lee sin"
        // would appear as two entries, although the filter itself matches them both ignoring case.
        foreach (var champ in JungleWorkshopService.Paths
            .Select(p => p.Champion).Where(c => !string.IsNullOrWhiteSpace(c))
            .Distinct().OrderBy(c => c))
            ChampionFilter.Items.Add(new ComboBoxItem { Content = champ, Tag = champ });
        ChampionFilter.SelectedIndex = 0;
    }

    private void RefreshPaths()
    {
        // Guards against a call before PathsPanel is assigned, as can happen when a control event
        // fires while InitializeComponent is still loading the XAML.
        if (PathsPanel == null) return;
        // ApplyFilters returns a lazy query, which is enumerated once by the loop below.
        var filtered = ApplyFilters(JungleWorkshopService.Paths);
        PathsPanel.Children.Clear();

        foreach (var path in filtered)
            PathsPanel.Children.Add(CreateCard(path));

        // A placeholder appears when nothing matches, including when the service holds no paths at
        // all.
        if (PathsPanel.Children.Count == 0)
            PathsPanel.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Strategy.Workshop.Jungle.Empty,
                Foreground = new SolidColorBrush(Color.FromRgb(100, 100, 120)),
                FontSize = 14, Margin = new Thickness(8)
            });
    }

    /// <summary>
    /// The filters combine with AND: search, then champion, then side, and the sort comes last. The
    /// search is a case-insensitive substring match on any of four fields. For example, "lee"
    /// matches the champion "Lee Sin" and also a title containing "Sleep".
    /// </summary>
    private IEnumerable<WorkshopJunglePath> ApplyFilters(List<WorkshopJunglePath> paths)
    {
        var q = paths.AsEnumerable();
        var search = SearchBox.Text.Trim();
        if (!string.IsNullOrWhiteSpace(search))
            q = q.Where(p => p.Titre.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                             p.CreatorName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                             p.Champion.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                             p.Description.Contains(search, StringComparison.OrdinalIgnoreCase));

        // The champion must match the selected tag exactly, ignoring case. The side test below is
        // an exact, case-sensitive comparison with the side item's tag.
        if (ChampionFilter.SelectedItem is ComboBoxItem ci && ci.Tag is string cf && cf.Length > 0)
            q = q.Where(p => p.Champion.Equals(cf, StringComparison.OrdinalIgnoreCase));

        if (SideFilter.SelectedItem is ComboBoxItem si && si.Tag is string sf && sf.Length > 0)
            q = q.Where(p => p.Side == sf);

        // Maps the sort box index to an ordering. Any other index, including -1 when nothing is
        // selected, falls back to newest first.
        q = SortBox.SelectedIndex switch
        {
            0 => q.OrderByDescending(p => p.CreatedAt),
            1 => q.OrderBy(p => p.CreatedAt),
            2 => q.OrderByDescending(p => p.Likes),
            3 => q.OrderByDescending(p => p.Saves),
            4 => q.OrderBy(p => p.Champion).ThenBy(p => p.Titre),
            5 => q.OrderBy(p => p.CreatorName).ThenBy(p => p.Titre),
            _ => q.OrderByDescending(p => p.CreatedAt),
        };
        return q;
    }

    private Border CreateCard(WorkshopJunglePath path)
    {
        // isSaved decides the save button's text, colours, cursor and whether it gets a click
        // handler.
        var isSaved = JungleWorkshopService.IsAlreadySaved(path);
        // Any side other than exactly "Blue" is drawn with the red colour and the red badge.
        var isBlue  = path.Side == "Blue";
        var sideColor = isBlue
            ? Color.FromRgb(100, 150, 255)
            : Color.FromRgb(255, 100, 100);

        var border = new Border
        {
            Width = 280, Margin = new Thickness(0, 0, 12, 12),
            Background = new SolidColorBrush(Color.FromArgb(80, 20, 35, 20)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(100, 76, 175, 80)),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12)
        };

        var content = new StackPanel();

        // Header : champion + titre + badge côté
        var header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        // The icon is optional. An exception thrown while building it, such as a malformed URL
        // rejected by Uri, is swallowed so the card still renders without an icon.
        var champData = ChampionService.GetByName(path.Champion);
        if (champData != null && !string.IsNullOrEmpty(champData.IconUrl))
        {
            try
            {
                var iconImg = new Image
                {
                    Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(champData.IconUrl)),
                    Width = 34, Height = 34, Stretch = Stretch.UniformToFill,
                    Margin = new Thickness(0, 0, 8, 0)
                };
                // An ellipse centred at (17,17) with radius 17 matches the 34-pixel image, so the
                // icon is clipped to a full circle.
                iconImg.Clip = new System.Windows.Media.EllipseGeometry(new Point(17, 17), 17, 17);
                header.Children.Add(iconImg);
            }
            catch { }
        }
        var txt = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        txt.Children.Add(new TextBlock
        {
            Text = path.Champion,
            Foreground = new SolidColorBrush(Color.FromRgb(180, 220, 180)),
            FontSize = 11
        });
        // MaxWidth and the ellipsis keep a long title from pushing the side badge out of the
        // 280-pixel card.
        txt.Children.Add(new TextBlock
        {
            Text = path.Titre, Foreground = Brushes.White,
            FontSize = 14, FontWeight = FontWeights.Bold,
            TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 160
        });
        header.Children.Add(txt);
        header.Children.Add(new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(40, sideColor.R, sideColor.G, sideColor.B)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(120, sideColor.R, sideColor.G, sideColor.B)),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2), Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = isBlue ? Loc.I.T.Strategy.Workshop.Jungle.SideBlueBadge : Loc.I.T.Strategy.Workshop.Jungle.SideRedBadge,
                Foreground = new SolidColorBrush(sideColor),
                FontSize = 10, FontWeight = FontWeights.SemiBold
            }
        });
        content.Children.Add(header);

        // Auteur + date + patch
        var meta = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        meta.Children.Add(new TextBlock
        {
            Text = string.Format(Loc.I.T.Strategy.Workshop.Shared.ByCreator, path.CreatorName),
            Foreground = new SolidColorBrush(Color.FromRgb(76, 175, 80)),
            FontSize = 11
        });
        // {0:d} uses the short date pattern of the application's current culture.
        meta.Children.Add(new TextBlock
        {
            Text = string.Format(Loc.I.Culture, "  ·  {0:d}", path.CreatedAt),
            Foreground = new SolidColorBrush(Color.FromRgb(90, 90, 110)), FontSize = 11
        });
        if (!string.IsNullOrEmpty(path.Patch))
            meta.Children.Add(new TextBlock
            {
                Text = "  ·  " + string.Format(Loc.I.T.Strategy.Workshop.Shared.PatchBadge, path.Patch),
                Foreground = new SolidColorBrush(Color.FromRgb(90, 90, 110)), FontSize = 11
            });
        content.Children.Add(meta);

        // Description
        if (!string.IsNullOrWhiteSpace(path.Description))
            content.Children.Add(new TextBlock
            {
                Text = path.Description,
                Foreground = new SolidColorBrush(Color.FromRgb(150, 150, 170)),
                FontSize = 11, TextWrapping = TextWrapping.Wrap,
                MaxHeight = 40, TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(0, 0, 0, 8)
            });

        // Aperçu path — camps (max 6)
        var campElements = path.Elements
            .Where(e => e.Type == PathElementType.Camp && e.Order >= 0)
            .OrderBy(e => e.Order).Take(6).ToList();

        // Camps only count if their Order is 0 or more; they are sorted by Order and capped at
        // six. The action icons below are added to the same panel, so a path with no ordered camp
        // shows no actions either.
        if (campElements.Count > 0)
        {
            var pathPanel = new WrapPanel { Margin = new Thickness(0, 0, 0, 10) };
            foreach (var camp in campElements)
            {
                // The colour comes from the editor camp table by label, with grey as the fallback.
                // ConvertFromString then parses that colour string into a brush colour.
                var campColor = CampPositionService.EditorPositions
                    .TryGetValue(camp.Label, out var info) ? info.Color : "#888888";
                var circle = new Grid { Width = 28, Height = 28, Margin = new Thickness(0, 0, 4, 4), ToolTip = JunglePathTab.CampLabel(camp.Label) };
                circle.Children.Add(new System.Windows.Shapes.Ellipse
                    { Width = 28, Height = 28, Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(campColor!)), Opacity = 0.85 });
                circle.Children.Add(new TextBlock
                {
                    Text = camp.Order.ToString(),
                    Foreground = Brushes.White, FontSize = 11, FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                });
                // A small dagger in the top-right corner of the circle marks a camp that uses
                // smite.
                if (camp.HasSmite)
                    circle.Children.Add(new TextBlock { Text = "🗡", FontSize = 8,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Top });
                pathPanel.Children.Add(circle);
            }

            // Up to three elements that are neither camps nor strokes are shown, in list order
            // rather than by Order. Types not named below get a plain dot.
            foreach (var action in path.Elements
                .Where(e => e.Type != PathElementType.Camp && e.Type != PathElementType.Stroke)
                .Take(3))
            {
                var emoji = action.Type switch
                    {
                        PathElementType.Gank  => "🏃",
                        PathElementType.Ward  => "👁",
                        PathElementType.Invade => "⚔",
                        PathElementType.Smite => "🗡",
                        _ => "●"
                    };
                pathPanel.Children.Add(new TextBlock
                    { Text = emoji, FontSize = 16, VerticalAlignment = VerticalAlignment.Center,
                      Margin = new Thickness(2, 0, 4, 4), ToolTip = action.Type.ToString() });
            }
            content.Children.Add(pathPanel);
        }

        // Footer : like + save
        var footer = new Grid { Margin = new Thickness(0, 4, 0, 0) };
        // The columns hold the like button, the saves count, a star spacer that pushes the last
        // column right, and the save button.
        footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var likeBtn = new Button
        {
            Content = $"♥ {path.Likes}",
            Background = new SolidColorBrush(Color.FromArgb(40, 229, 57, 53)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(80, 229, 57, 53)),
            BorderThickness = new Thickness(1),
            Foreground = new SolidColorBrush(Color.FromRgb(229, 115, 115)),
            Padding = new Thickness(8, 4, 8, 4), FontSize = 11,
            Style = (Style)FindResource("CardBtn"), Cursor = Cursors.Hand
        };
        // The button is disabled before the await, so each card sends at most one like. Afterwards
        // the label shows whatever path.Likes holds once the call finishes. The button stays
        // disabled until the list is rebuilt with new cards.
        likeBtn.Click += async (s, e) =>
        {
            ((Button)s).IsEnabled = false;
            await JungleWorkshopService.IncrementLikesAsync(path.Id);
            ((Button)s).Content = $"♥ {path.Likes}";
        };
        Grid.SetColumn(likeBtn, 0);
        footer.Children.Add(likeBtn);

        var savesText = new TextBlock
        {
            Text = $"⬇ {path.Saves}",
            Foreground = new SolidColorBrush(Color.FromRgb(100, 100, 120)),
            FontSize = 11, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(savesText, 1);
        footer.Children.Add(savesText);

        var saveBtn = new Button
        {
            Content      = isSaved ? Loc.I.T.Strategy.Workshop.Shared.SavedItem : Loc.I.T.Strategy.Workshop.Shared.SaveItem,
            IsEnabled    = !isSaved,
            Foreground   = isSaved ? new SolidColorBrush(Color.FromRgb(76, 175, 80)) : Brushes.White,
            Background   = isSaved ? new SolidColorBrush(Color.FromArgb(40, 76, 175, 80)) : new SolidColorBrush(Color.FromArgb(60, 76, 175, 80)),
            BorderBrush  = isSaved ? new SolidColorBrush(Color.FromArgb(100, 76, 175, 80)) : new SolidColorBrush(Color.FromArgb(100, 76, 175, 80)),
            BorderThickness = new Thickness(1),
            Padding      = new Thickness(10, 4, 10, 4), FontSize = 12,
            Cursor       = isSaved ? Cursors.Arrow : Cursors.Hand, // cache la main sur un bouton désactivé
            Style        = (Style)FindResource("CardBtn")
        };
        // A saved path gets no handler. After saving, RefreshPaths rebuilds every card, and
        // IsAlreadySaved then gives the new card its saved look.
        if (!isSaved)
        {
            saveBtn.Click += (s, e) =>
            {
                JungleWorkshopService.SaveLocally(path);
                RefreshPaths();
            };
        }
        Grid.SetColumn(saveBtn, 3);
        footer.Children.Add(saveBtn);
        content.Children.Add(footer);

        border.Child = content;
        return border;
    }

    // ── Events ────────────────────────────────────────────────────
    private void Filter_Changed(object sender, EventArgs e) => RefreshPaths();
    /// <summary>
    /// Index 0 is the "all" entry for the champion filter and newest first for the sort. The side
    /// filter's first entry comes from the XAML.
    /// </summary>
    private void ResetFilters_Click(object sender, RoutedEventArgs e)
    {
        SearchBox.Text = "";
        ChampionFilter.SelectedIndex = 0;
        SideFilter.SelectedIndex     = 0;
        SortBox.SelectedIndex        = 0;
    }
    /// <summary>
    /// Reloading is delegated to the owning tab. The champion filter entries are not rebuilt here.
    /// </summary>
    private async void Refresh_Click(object sender, RoutedEventArgs e) => await _parent.LoadAsync();
}
