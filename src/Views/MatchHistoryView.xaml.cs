/*
 * Shows a player's match history as a list of clickable cards, with a row of count and season
 * filter buttons above it. A filter click passes the chosen preset to the fetcher delegate,
 * replaces the current summaries and rebuilds the list. A click on a card fetches the full match
 * through the detail delegate and raises MatchSelected with that match and the stored puuid. A
 * click on a card's toggle bar fetches the same detail only on its first successful open and shows
 * a shared scoreboard inside the card. The _busy flag, which ShowLoading sets, makes filter and
 * card clicks return early while a fetch is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

// ============================================================
// Full historique detail view, navigated to from a stats tab section.
//
// The list starts with the data handed in via the constructor. Each filter
// (10/25/50/100/season) reloads the list through the fetcher delegate.
//
// Each row:
//   - Clicking the row goes to the match analysis tab (MatchSelected)
//   - Clicking the toggle bar at the bottom expands an inline scoreboard
//     (fetches the match detail on demand and renders MatchScoreboard)
//
// Zero text duplicated in the code - all Loc.I.T.Stats with string.Format to
// fill the {0} placeholders.
// ============================================================
public partial class MatchHistoryView : UserControl, ILocalizable
{
    // --- Public API ---

    public event Action<RiotService.PostGameMatch, string>? MatchSelected;

    // ============================================================
    // FILTERS (the season label comes from Loc.I.T.Stats)
    // ============================================================

    private readonly List<MatchFilter> _filters = new()
    {
        new MatchFilter { Label = "10",  DesiredCount = 10,  Season = false },
        new MatchFilter { Label = "25",  DesiredCount = 25,  Season = false },
        new MatchFilter { Label = "50",  DesiredCount = 50,  Season = false },
        new MatchFilter { Label = "100", DesiredCount = 100, Season = false },
        new MatchFilter { Label = Loc.I.T.Stats.History.FilterSeason,
                          DesiredCount = 220, Season = true },
    };

    // ============================================================
    // FIELDS
    // ============================================================

    private readonly string _puuid;
    /// <summary>
    /// Holds the summaries currently shown; each filter fetch replaces the whole list, and
    /// BuildList reads it again on every rebuild.
    /// </summary>
    private List<RiotService.MatchSummary> _summaries;
    /// <summary>
    /// Receives the clicked preset and returns the new list of summaries; this view never reads
    /// DesiredCount or Season itself.
    /// </summary>
    private readonly Func<MatchFilter, Task<List<RiotService.MatchSummary>>> _fetcher;
    /// <summary>
    /// Turns a match id into a full match, or null when none is available; both card clicks and
    /// inline expansion use it.
    /// </summary>
    private readonly Func<string, Task<RiotService.PostGameMatch?>> _detailFetcher;
    /// <summary>
    /// Keys are the MatchFilter instances from _filters; MatchFilter does not override Equals, so
    /// lookups match by reference.
    /// </summary>
    private readonly Dictionary<MatchFilter, Button> _filterBtns = new();
    private MatchFilter _activeFilter;
    /// <summary>
    /// Set and cleared only through ShowLoading; the toggle-bar handler does not check it.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// The initial list is displayed as given, without calling the fetcher.
    /// </summary>
    public MatchHistoryView(
        string puuid,
        List<RiotService.MatchSummary> initial,
        Func<MatchFilter, Task<List<RiotService.MatchSummary>>> fetcher,
        Func<string, Task<RiotService.PostGameMatch?>> detailFetcher)
    {
        // Must run first, because BuildFilterBar, BuildList and ShowLoading use FilterBar,
        // MatchList and LoadingOverlay from the XAML.
        InitializeComponent();
        _puuid = puuid;
        _summaries = initial;
        _fetcher = fetcher;
        _detailFetcher = detailFetcher;
        // Active filter is always the first one ("10" => 10 games).
        _activeFilter = _filters[0];

        BuildFilterBar();
        BuildList();
    }

    // ============================================================
    // RELOCALIZATION
    // ============================================================

    public void RelocalizeUi()
    {
        // Rebuilds from the current _summaries and active filter without fetching again; the cards
        // are recreated, so any expanded or loaded inline scoreboard is lost.
        BuildFilterBar();
        BuildList();
    }

    // ============================================================
    // FILTER BAR
    // ============================================================

    private static readonly Color AccentColor = Color.FromRgb(0x7C, 0x83, 0xFD);

    /// <summary>
    /// Clears both the panel and the dictionary first, so repeated calls (constructor,
    /// relocalization) never duplicate buttons.
    /// </summary>
    private void BuildFilterBar()
    {
        FilterBar.Children.Clear();
        _filterBtns.Clear();

        foreach (var f in _filters)
        {
            var btn = new Button
            {
                Content = f.Label,
                Style = (Style)FindResource("NeutralBtn"),
                FontSize = 11,
                Padding = new Thickness(10, 4, 10, 4),
                Margin = new Thickness(0, 0, 6, 0),
            };
            // Each lambda captures its own f, because the foreach variable is new on every pass.
            btn.Click += async (_, _) => await OnFilterClicked(f);
            _filterBtns[f] = btn;
            FilterBar.Children.Add(btn);
        }
        UpdateFilterVisual();
    }

    /// <summary>
    /// Highlights the one button whose filter is the same instance as _activeFilter and resets
    /// every other button.
    /// </summary>
    private void UpdateFilterVisual()
    {
        foreach (var (f, btn) in _filterBtns)
        {
            bool active = ReferenceEquals(f, _activeFilter);
            btn.Background = active
                ? new SolidColorBrush(AccentColor)
                : Brushes.Transparent;
            btn.Foreground = active
                ? Brushes.White
                : (Brush)FindResource("TextBrush");
            btn.FontWeight = active ? FontWeights.Bold : FontWeights.Normal;
        }
    }

    /// <summary>
    /// The active filter and its highlight change before the fetch. If the fetcher throws, finally
    /// still hides the overlay and re-enables the buttons, but BuildList is skipped, so the old
    /// list stays under the new highlight. Clicking the filter that is already active fetches
    /// again.
    /// </summary>
    private async Task OnFilterClicked(MatchFilter f)
    {
        if (_busy) return;
        _activeFilter = f;
        UpdateFilterVisual();
        ShowLoading(true);
        try
        {
            _summaries = await _fetcher(f);
        }
        finally
        {
            // Runs whether or not the fetch succeeded, so _busy can never stay true after a failed
            // fetch.
            ShowLoading(false);
        }
        BuildList();
    }

    /// <summary>
    /// Sets _busy, the overlay and the enabled state of every filter button together, so all three
    /// always agree.
    /// </summary>
    private void ShowLoading(bool on)
    {
        _busy = on;
        LoadingOverlay.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        foreach (var btn in _filterBtns.Values)
            btn.IsEnabled = !on;
    }

    // ============================================================
    // LIST
    // ============================================================

    private void BuildList()
    {
        MatchList.Children.Clear();

        // An empty result shows a centred message instead of cards.
        if (_summaries.Count == 0)
        {
            MatchList.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Stats.History.Empty,
                Foreground = new SolidColorBrush(Color.FromRgb(100, 100, 120)),
                FontSize = 14,
                Margin = new Thickness(0, 40, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
            });
            return;
        }

        foreach (var s in _summaries)
            MatchList.Children.Add(BuildRow(s));
    }

    // ============================================================
    // ROW CONSTRUCTION
    // ============================================================

    private const int CardItemSize = 30;
    private const int CardInfoWidth = 380;

    /// <summary>
    /// Builds a card as a vertical stack: a grid with a 5 px stripe and the content, then the
    /// toggle bar, then the collapsed detail area. The background reuses the win or loss colour at
    /// alpha 0x0C, roughly 5%, so the result shows as a faint tint.
    /// </summary>
    private Border BuildRow(RiotService.MatchSummary s)
    {
        // --- Outer card ---
        bool isWin = s.Win;
        var winColor = isWin
            ? Color.FromRgb(0x4C, 0xAF, 0x50)
            : Color.FromRgb(0xE5, 0x39, 0x35);
        var bg = isWin
            ? Color.FromArgb(0x0C, 0x4C, 0xAF, 0x50)
            : Color.FromArgb(0x0C, 0xE5, 0x39, 0x35);

        var card = new Border
        {
            Margin = new Thickness(0, 0, 0, 8),
            CornerRadius = new CornerRadius(8),
            ClipToBounds = true,
            Background = new SolidColorBrush(bg),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x1C, 0xFF, 0xFF, 0xFF)),
            BorderThickness = new Thickness(1),
            Cursor = Cursors.Hand,
        };

        var outer = new Grid();
        outer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
        outer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // --- Left win/lose stripe ---
        var stripe = new Border { Background = new SolidColorBrush(winColor) };
        Grid.SetColumn(stripe, 0);
        outer.Children.Add(stripe);

        // --- Inline detail panel (tag holds PostGameMatch when loaded) ---
        var detailBorder = new Border
        {
            Visibility = Visibility.Collapsed,
            Background = new SolidColorBrush(Color.FromArgb(0x1E, 0x00, 0x00, 0x00)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF)),
            BorderThickness = new Thickness(0, 1, 0, 0),
        };
        // Prevent detail clicks from bubbling up to the row handler
        detailBorder.MouseLeftButtonDown += (_, e) => e.Handled = true;

        // --- Row content grid ---
        var inner = BuildRowContent(s, isWin, winColor, detailBorder);
        Grid.SetColumn(inner, 1);
        outer.Children.Add(inner);

        // --- Toggle bar + inline content ---
        var toggleLabel = new TextBlock
        {
            Text = Loc.I.T.Stats.History.Expand,
            Foreground = new SolidColorBrush(Color.FromRgb(0x96, 0x96, 0xAA)),
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var toggleBar = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(0x10, 0xFF, 0xFF, 0xFF)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF)),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(0, 5, 0, 5),
            Cursor = Cursors.Hand,
            Child = toggleLabel,
        };
        // The hover brush only raises the alpha from 0x10 to 0x1E; MouseLeave restores the resting
        // value.
        toggleBar.MouseEnter += (_, _) => toggleBar.Background =
            new SolidColorBrush(Color.FromArgb(0x1E, 0xFF, 0xFF, 0xFF));
        toggleBar.MouseLeave += (_, _) => toggleBar.Background =
            new SolidColorBrush(Color.FromArgb(0x10, 0xFF, 0xFF, 0xFF));

        // Handled stops the click from also reaching the card handler, which would open the
        // analysis tab. Tag is set only after a successful load. For example, on the first open
        // the loading label appears and the match is fetched; closing and reopening then shows the
        // cached panel with no fetch. After a null result, Tag stays null, so the next open tries
        // again.
        toggleBar.MouseLeftButtonDown += async (_, e) =>
        {
            e.Handled = true;
            // isOpen is the state after this click: true when the panel was hidden and is now
            // being shown.
            bool isOpen = detailBorder.Visibility != Visibility.Visible;
            detailBorder.Visibility = isOpen ? Visibility.Visible : Visibility.Collapsed;
            toggleLabel.Text = isOpen ? Loc.I.T.Stats.History.Collapse : Loc.I.T.Stats.History.Expand;

            if (isOpen && detailBorder.Tag == null)
            {
                // Lazy-load the full match to build the card.
                detailBorder.Child = MakeMiniLabel(Loc.I.T.Stats.History.Loading);
                // The user may collapse the panel while this await runs; the result is still
                // placed into the panel and cached.
                var match = await _detailFetcher(s.MatchId);
                if (match != null)
                {
                    detailBorder.Child = BuildDetailPanel(match, match.LocalPlayer);
                    detailBorder.Tag = match;
                }
                else
                {
                    detailBorder.Child = MakeMiniLabel(Loc.I.T.Stats.History.DetailUnavailable);
                }
            }
        };

        // The toggle bar sits above the detail area, so the scoreboard opens below the bar.
        var content = new StackPanel();
        content.Children.Add(outer);
        content.Children.Add(toggleBar);
        content.Children.Add(detailBorder);
        card.Child = content;

        // --- Click row => open match analysis tab ---
        card.MouseLeftButtonDown += async (_, _) => await OpenDetailAsync(s.MatchId);

        // A click anywhere on the card except the toggle bar or the detail area calls
        // OpenDetailAsync.
        return card;
    }

    /// <summary>
    /// Lays the row out in four columns: a 40 px icon, a fixed 380 px info block, the icons at
    /// their natural width, and a star column that takes the remaining space.
    /// </summary>
    private Grid BuildRowContent(
        RiotService.MatchSummary s, bool isWin, Color winColor, Border detailBorder)
    {
        var row = new Grid { Margin = new Thickness(10, 4, 10, 4) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(CardInfoWidth) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // Champion icon (col 0)
        if (!string.IsNullOrEmpty(s.IconUrl))
        {
            // The try covers building the Uri; a malformed IconUrl leaves column 0 empty instead
            // of failing the row.
            try
            {
                var img = new Image
                {
                    Width = 34,
                    Height = 34,
                    Stretch = Stretch.UniformToFill,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                // The centre and radius of 17 are half of the 34 px image, so the clip is a circle
                // that fills it.
                img.Clip = new System.Windows.Media.EllipseGeometry(
                    new Point(17, 17), 17, 17);
                img.Source = new BitmapImage(new Uri(s.IconUrl));
                Grid.SetColumn(img, 0);
                row.Children.Add(img);
            }
            catch { /* avatar missing, non-fatal */ }
        }

        // Info panel (col 1)
        var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 12, 0) };

        // Line 1: result badge + champion name + role + KDA.
        var line1 = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 3) };

        // L/W badge
        var resultBadge = new Border
        {
            Background = new SolidColorBrush(winColor),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(5, 1, 5, 1),
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = isWin ? Loc.I.T.Stats.History.Victory : Loc.I.T.Stats.History.Defeat,
                Foreground = Brushes.White,
                FontSize = 11,
                FontWeight = FontWeights.Bold,
            },
        };
        line1.Children.Add(resultBadge);

        // Champion name
        line1.Children.Add(new TextBlock
        {
            Text = s.ChampionName,
            Foreground = Brushes.White,
            FontWeight = FontWeights.Bold,
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0),
        });

        // Role (lane)
        string roleName = FormatRole(s.Position);
        // FormatRole returns "" for an unknown or missing position, and then no role text is
        // added.
        if (!string.IsNullOrEmpty(roleName))
        {
            line1.Children.Add(new TextBlock
            {
                Text = roleName,
                Foreground = new SolidColorBrush(Color.FromRgb(0x96, 0x96, 0xAA)),
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0),
            });
        }

        // KDA
        line1.Children.Add(new TextBlock
        {
            Text = $"{s.Kills}/{s.Deaths}/{s.Assists}",
            Foreground = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)),
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0),
        });
        // With deaths at zero no ratio is formatted and PerfectKda is shown. Otherwise, for
        // example KDA 3.456, "F1" gives "3.5" in the locale's culture, and that value fills {0} of
        // KdaSuffix.
        line1.Children.Add(new TextBlock
        {
            // "Perfect KDA" when deaths==0. Otherwise show the formatted amount
            // + the suffix ("KDA") from the locale so the word is translated.
            Text = s.Deaths == 0
                ? Loc.I.T.Stats.History.PerfectKda
                : string.Format(Loc.I.T.Stats.History.KdaSuffix, s.KDA.ToString("F1", Loc.I.Culture)),
            Foreground = new SolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xB4)),
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
        });
        info.Children.Add(line1);

        // Line 2: queue, duration, date, CS and kill participation.
        string queueLabel = Loc.I.T.Stats.Queues.Label(s.QueueId)
                            ?? (string.IsNullOrEmpty(s.QueueName)
                                ? Loc.I.T.Stats.History.QueueFallback
                                : s.QueueName);
        // The queue label above comes from the localized name for QueueId first, then the API's
        // QueueName, then the fallback text. Duration 754 s gives "12:34".
        string durationStr = FormatDuration(s.Duration);
        string recency = RelativeDate(s.GameDate);
        // CardLine fills {0} with the queue, {1} with the duration, {2} with the recency, {3} with
        // CS and {4} with kill participation as a percent; 0.634 becomes "63".
        info.Children.Add(new TextBlock
        {
            Text = string.Format(Loc.I.Culture, Loc.I.T.Stats.History.CardLine,
                queueLabel, durationStr, recency, s.CS, (s.KillParticipation * 100.0).ToString("F0", Loc.I.Culture)),
            Foreground = new SolidColorBrush(Color.FromRgb(0x82, 0x82, 0x96)),
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0),
        });

        Grid.SetColumn(info, 1);
        row.Children.Add(info);

        // Icons panel (col 2): spells + keystone + items in one row.
        var iconsPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(4, 0, 4, 0),
        };

        // Spells (2)
        var spellsPanel = new StackPanel { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
        // A spell id missing from _spellKeys gives null and is skipped; the spell column is added
        // only when at least one icon was built.
        var spell1 = BuildSpellIcon(s.Summoner1Id, s.DdragonVersion, 15);
        var spell2 = BuildSpellIcon(s.Summoner2Id, s.DdragonVersion, 15);
        if (spell1 != null) spellsPanel.Children.Add(spell1);
        if (spell2 != null) spellsPanel.Children.Add(spell2);
        if (spellsPanel.Children.Count > 0)
            iconsPanel.Children.Add(spellsPanel);

        // Keystone
        var keystone = BuildKeystoneIcon(s.KeystoneId, 26);
        if (keystone != null) iconsPanel.Children.Add(keystone);

        // Items (6 slots, then trinket)
        var itemsPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 0, 0) };
        // There are always exactly six item slots; when ItemIds is shorter, the rest are empty
        // placeholders, and entries past six are not shown.
        for (int i = 0; i < 6; i++)
            itemsPanel.Children.Add(i < s.ItemIds.Count
                ? BuildItemIcon(s.ItemIds[i], s.DdragonVersion, CardItemSize)
                : BuildEmptyItemSlot(CardItemSize));
        // Trinket
        itemsPanel.Children.Add(s.TrinketId > 0
            ? BuildItemIcon(s.TrinketId, s.DdragonVersion, CardItemSize)
            : BuildEmptyItemSlot(CardItemSize));
        iconsPanel.Children.Add(itemsPanel);

        if (iconsPanel.Children.Count > 0)
        {
            Grid.SetColumn(iconsPanel, 2);
            row.Children.Add(iconsPanel);
        }

        return row;
    }

    // ============================================================
    // DETAIL (on demand, scoreboard)
    // ============================================================

    private async Task OpenDetailAsync(string matchId)
    {
        // Shares _busy with the filters, so card clicks are ignored while any fetch runs. The
        // match is fetched again even if its inline panel is already loaded, and a null result
        // raises no event.
        if (_busy) return;
        ShowLoading(true);
        RiotService.PostGameMatch? match;
        try
        {
            match = await _detailFetcher(matchId);
        }
        finally
        {
            ShowLoading(false);
        }
        if (match != null)
            MatchSelected?.Invoke(match, _puuid);
    }

    /// <summary>
    /// Uses the same margin as BuildDetailPanel, so the loading and error text line up with the
    /// scoreboard that replaces them.
    /// </summary>
    private static TextBlock MakeMiniLabel(string text) => new TextBlock
    {
        Text = text,
        Foreground = new SolidColorBrush(Color.FromRgb(0x96, 0x96, 0xAA)),
        FontSize = 11,
        Margin = new Thickness(15, 8, 10, 10),
    };

    /// <summary>
    /// The scoreboard is built only from the match and its DdragonVersion.
    /// </summary>
    private StackPanel BuildDetailPanel(
        RiotService.PostGameMatch match, RiotService.PostGameParticipant? lp)
    {
        var panel = new StackPanel { Margin = new Thickness(15, 8, 10, 10) };
        // The scoreboard is the same as in the Analysis tab, shared component.
        panel.Children.Add(MatchScoreboard.BuildSymmetric(match, match.DdragonVersion));
        return panel;
    }

    // ============================================================
    // HELPERS
    // ============================================================

    /// <summary>Data Dragon summoner spell image key (SummonerFlash.png, SummonerHeal.png, ...).</summary>
    private static readonly Dictionary<int, string> _spellKeys = new()
    {
        { 1,  "SummonerBoost" },
        { 3,  "SummonerExhaust" },
        { 4,  "SummonerFlash" },
        { 6,  "SummonerHaste" },
        { 7,  "SummonerHeal" },
        { 11, "SummonerSmite" },
        { 12, "SummonerTeleport" },
        { 13, "SummonerMana" },
        { 14, "SummonerDot" },
        { 21, "SummonerBarrier" },
        { 30, "SummonerPoroRecall" },
        { 31, "SummonerPoroThrow" },
        { 32, "SummonerSnowball" },
        { 39, "SummonerSnowURFSnowball_Mark" },
    };

    /// <summary>
    /// Maps the spell id to an image key and loads it from Data Dragon for the given version. For
    /// example, id 4 gives SummonerFlash.png under cdn/{ddVer}/img/spell/. The result is null for
    /// an unknown id or a Uri that cannot be built.
    /// </summary>
    private static Image? BuildSpellIcon(int spellId, string ddVer, int size)
    {
        if (!_spellKeys.TryGetValue(spellId, out var key))
            return null;
        var img = new Image
        {
            Width = size, Height = size,
            Stretch = Stretch.UniformToFill,
            Margin = new Thickness(0, 1, 0, 1),
        };
        try { img.Source = new BitmapImage(new Uri(
            $"https://ddragon.leagueoflegends.com/cdn/{ddVer}/img/spell/{key}.png")); }
        catch { return null; }
        // A clip with 3 px corner radii gives the same rounded square that the item icons use.
        img.Clip = new System.Windows.Media.RectangleGeometry(
            new Rect(0, 0, size, size), 3, 3);
        return img;
    }

    /// <summary>
    /// The keystone image path comes from DDragonRunesService and sits under the unversioned
    /// cdn/img/ root; an empty path or a bad Uri gives null, and the caller then adds nothing.
    /// </summary>
    private static Image? BuildKeystoneIcon(int keystoneId, int size)
    {
        var path = DDragonRunesService.KeystoneIcon(keystoneId);
        if (string.IsNullOrEmpty(path)) return null;
        var img = new Image
        {
            Width = size, Height = size,
            Stretch = Stretch.UniformToFill,
            Margin = new Thickness(2, 0, 0, 0),
        };
        try { img.Source = new BitmapImage(new Uri(
            "https://ddragon.leagueoflegends.com/cdn/img/" + path)); }
        catch { return null; }
        // Half the size is both centre and radius, so size 26 gives a circle centred at (13, 13)
        // with radius 13.
        img.Clip = new System.Windows.Media.EllipseGeometry(
            new Point(size / 2.0, size / 2.0), size / 2.0, size / 2.0);
        return img;
    }

    /// <summary>Item slot placeholder: dark rounded square (transparent).</summary>
    private static Border BuildEmptyItemSlot(int size) => new Border
    {
        Width = size,
        Height = size,
        Margin = new Thickness(1, 0, 1, 0),
        CornerRadius = new CornerRadius(3),
        Background = new SolidColorBrush(Color.FromArgb(0x24, 0x00, 0x00, 0x00)),
        BorderBrush = new SolidColorBrush(Color.FromArgb(0x1C, 0xFF, 0xFF, 0xFF)),
        BorderThickness = new Thickness(1),
    };

    /// <summary>
    /// Never returns null. If the Uri cannot be built, the image has no source but still takes up
    /// its clipped square, so the item row keeps its width. The size defaults to 22 when no size is
    /// given.
    /// </summary>
    internal static Image BuildItemIcon(int itemId, string ddVer, int size = 22)
    {
        var img = new Image
        {
            Width = size,
            Height = size,
            Stretch = Stretch.UniformToFill,
            Margin = new Thickness(1, 0, 1, 0),
        };
        try { img.Source = new BitmapImage(new Uri(
            $"https://ddragon.leagueoflegends.com/cdn/{ddVer}/img/item/{itemId}.png")); }
        catch { }
        img.Clip = new System.Windows.Media.RectangleGeometry(
            new Rect(0, 0, size, size), 3, 3);
        return img;
    }

    /// <summary>
    /// Turns an API position into the localized role name; "BOTTOM" maps to the Adc entry and
    /// "UTILITY" to Support, and any other value gives "".
    /// </summary>
    private static string FormatRole(string pos) => pos switch
    {
        "TOP"    => Loc.I.T.Stats.Radar.Top.RoleName,
        "JUNGLE" => Loc.I.T.Stats.Radar.Jungle.RoleName,
        "MIDDLE" => Loc.I.T.Stats.Radar.Mid.RoleName,
        "BOTTOM" => Loc.I.T.Stats.Radar.Adc.RoleName,
        "UTILITY"=> Loc.I.T.Stats.Radar.Support.RoleName,
        _        => "",
    };

    /// <summary>
    /// Minutes are not wrapped into hours: 754 gives "12:34" and 3605 gives "60:05".
    /// </summary>
    private static string FormatDuration(int seconds)
        => $"{seconds / 60}:{seconds % 60:D2}";

    /// <summary>
    /// Compares against local DateTime.Now, so the date is expected in local time. For example, 90
    /// minutes ago gives HoursAgo with 1 and 3.5 days ago gives DaysAgo with 3. Seven days or more
    /// gives the culture's short date. A future date has a negative difference and shows JustNow.
    /// </summary>
    private static string RelativeDate(DateTime d)
    {
        var t = Loc.I.T.Stats.Time;
        var diff = DateTime.Now - d;
        if (diff.TotalMinutes < 1) return t.JustNow;
        if (diff.TotalHours < 1)   return string.Format(t.MinutesAgo, (int)diff.TotalMinutes);
        if (diff.TotalDays < 1)    return string.Format(t.HoursAgo, (int)diff.TotalHours);
        if (diff.TotalDays < 7)    return string.Format(t.DaysAgo, (int)diff.TotalDays);
        return d.ToString("d", Loc.I.Culture);
    }

    // ============================================================
    // FILTER ELEMENT
    // ============================================================

    /// <summary>Preset for filtering the Historique list.</summary>
    public class MatchFilter
    {
        /// <summary>
        /// Label is the button text, while DesiredCount and Season only pass through to the fetcher
        /// delegate.
        /// </summary>
        public string Label { get; set; } = "";
        public int DesiredCount { get; set; }
        public bool Season { get; set; }
    }
}
