using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>
/// Partie en direct : les deux équipes de la partie en cours (Live Client Data API), le joueur local
/// marqué, puis les rangs de chacun joints par <see cref="SpectatorLookupService"/>. Actualisation
/// manuelle ou automatique (compte à rebours) tant que l'onglet est affiché.
/// </summary>
public partial class LiveGameTab : UserControl
{
    private const int AutoRefreshSeconds = 30;

    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };
    private int _countdown;
    private bool _refreshing;
    private LiveComposition? _composition;
    private string? _signature;
    private LiveRanksUiState _ranksState = LiveRanksUiState.NotRequested;
    private LiveLookupResult? _lookup;

    public LiveGameTab()
    {
        InitializeComponent();
        var d = Loc.I.T.Light.LiveGame;
        EyebrowText.Text = d.Eyebrow;
        TitleText.Text = d.Title;
        RefreshBtn.Content = d.Refresh;
        ShowMessage(d.Loading, "");
        _timer.Tick += (_, _) =>
        {
            if (--_countdown <= 0) _ = RefreshAsync(manual: false);
            else RefreshBtn.Content = string.Format(Loc.I.T.Light.LiveGame.RefreshIn, _countdown);
        };
        // Pas de sondage quand l'onglet est caché ; rouvert, il s'actualise tout de suite.
        IsVisibleChanged += (_, _) =>
        {
            if (IsVisible) _ = RefreshAsync(manual: false);
            else _timer.Stop();
        };
    }

    private void RefreshBtn_Click(object sender, RoutedEventArgs e) => _ = RefreshAsync(manual: true);

    private async Task RefreshAsync(bool manual)
    {
        if (_refreshing) return;
        _refreshing = true;
        _timer.Stop();
        RefreshBtn.IsEnabled = false;
        RefreshBtn.Content = Loc.I.T.Light.LiveGame.Refresh;
        try
        {
            await LiveGameService.RefreshCache();
            // Version Data Dragon lue au démarrage ("" hors ligne : pas d'icônes).
            var composition = LiveCompositionBuilder.FromCache(ChampionService.GetCurrentVersion());
            var signature = composition == null ? null : string.Join("|",
                composition.All
                    .Select(r => $"{r.Side}:{r.ChampionKey}:{r.SummonerName}"));
            // Même partie : la composition (et ses rangs) est gardée.
            bool newGame = _composition == null || signature != _signature;
            if (newGame)
            {
                _composition = composition;
                _signature = signature;
                _ranksState = LiveRanksUiState.NotRequested;
                _lookup = null;
            }
            Render();
            if (_composition is { Count: > 0 } c
                && (newGame || manual && _ranksState is not (LiveRanksUiState.Ready or LiveRanksUiState.Loading)))
                _ = LoadRanksAsync(c);
        }
        finally
        {
            _refreshing = false;
            RefreshBtn.IsEnabled = true;
            _countdown = AutoRefreshSeconds;
            RefreshBtn.Content = string.Format(Loc.I.T.Light.LiveGame.RefreshIn, _countdown);
            if (IsVisible) _timer.Start();
        }
    }

    /// <summary>Rangs : partie du joueur local via le backend, jointure sur la composition, rang de chacun.</summary>
    private async Task LoadRanksAsync(LiveComposition c)
    {
        _ranksState = LiveRanksUiState.Loading;
        Render();
        var local = c.All.FirstOrDefault(r => r.IsLocal);
        LiveLookupResult? lookup = null;
        var state = LiveRanksUiState.Unavailable;
        try
        {
            lookup = await SpectatorLookupService.GetLiveGameByRiotIdAsync(local?.SummonerName ?? "");
            state = SpectatorLookupService.StateFor(lookup.Outcome);
            if (state == LiveRanksUiState.Ready)
            {
                var plan = await SpectatorLookupService.PlanRankJoinAsync(c, lookup.Participants);
                if (plan.Verdict == SpectatorLookupService.RankJoinVerdict.Ok)
                    SpectatorLookupService.ApplyRankJoin(plan, await SpectatorLookupService.FetchParticipantRanksAsync(lookup.Participants));
                else
                    state = plan.Verdict == SpectatorLookupService.RankJoinVerdict.AmbiguousComposition
                        ? LiveRanksUiState.NotAttributable : LiveRanksUiState.Unavailable;
            }
        }
        catch (Exception ex)
        {
            App.LogError("LiveGameTab.LoadRanksAsync", ex);
            state = LiveRanksUiState.Unavailable;
        }
        if (c != _composition) return;   // autre partie entre-temps
        if (state != LiveRanksUiState.Ready)
            foreach (var row in c.All)
                row.Rank = LiveRank.Unavailable;
        _ranksState = state;
        _lookup = lookup;
        Render();
    }

    private void Render()
    {
        var d = Loc.I.T.Light.LiveGame;
        if (_composition is not { } c) { ShowMessage(d.NoGame, d.NoGameHint); return; }
        if (c.Count == 0) { ShowMessage(d.Waiting, ""); return; }

        var info = new List<string> { d.GameInProgress };
        if (c.GameMode.Length > 0) info.Add(ModeLabel(c.GameMode));
        info.Add(string.Format(Loc.I.Plural(c.Count, d.PlayerCountOne, d.PlayerCountOther), c.Count));
        if (c.Unknown.Count > 0) info.Add(string.Format(Loc.I.Plural(c.Unknown.Count, d.UnknownSideOne, d.UnknownSideOther), c.Unknown.Count));
        InfoText.Text = string.Join("  ·  ", info);
        RanksText.Text = SpectatorLookupService.MessageFor(_ranksState, _lookup?.RetryAfterS, _lookup?.ResetsInS);

        FillTeam(BluePanel, c.Order, c.LocalSide == TeamSide.Order ? d.BlueTeamYours : d.BlueTeam, Color.FromRgb(100, 150, 255));
        FillTeam(RedPanel, c.Chaos, c.LocalSide == TeamSide.Chaos ? d.RedTeamYours : d.RedTeam, Color.FromRgb(255, 100, 100));
        MessagePanel.Visibility = Visibility.Collapsed;
        MainScroll.Visibility = Visibility.Visible;
    }

    private void ShowMessage(string text, string hint)
    {
        MessageText.Text = text;
        HintText.Text = hint;
        InfoText.Text = "";
        RanksText.Text = "";
        MessagePanel.Visibility = Visibility.Visible;
        MainScroll.Visibility = Visibility.Collapsed;
    }

    private static string ModeLabel(string mode)
    {
        var m = Loc.I.T.Light.LiveGame.Modes;
        return mode switch
        {
            "CLASSIC" => m.Classic,
            "ARAM" => m.Aram,
            "PRACTICETOOL" => m.PracticeTool,
            "URF" => m.Urf,
            "ONEFORALL" => m.OneForAll,
            _ when mode.StartsWith("TUTORIAL", StringComparison.Ordinal) => m.Tutorial,
            _ => mode,
        };
    }

    private void FillTeam(StackPanel panel, List<LivePlayerRow> rows, string title, Color color)
    {
        panel.Children.Clear();
        panel.Children.Add(new TextBlock
        {
            Text = title,
            Foreground = new SolidColorBrush(color),
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 12,
            FontWeight = FontWeights.Bold,
            Margin = new Thickness(0, 0, 0, 8),
        });
        foreach (var row in rows)
            panel.Children.Add(PlayerCard(row));
    }

    private Border PlayerCard(LivePlayerRow row)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var fallback = new Border { Background = (Brush)FindResource("BorderColor"), CornerRadius = new CornerRadius(4) };
        var image = new Image { Visibility = Visibility.Collapsed };
        var icon = new Grid { Width = 36, Height = 36, Margin = new Thickness(0, 0, 10, 0) };
        icon.Children.Add(fallback);
        icon.Children.Add(image);
        if (row.ChampionIconUri.Length > 0) CosmeticImageLoader.Load(image, fallback, row.ChampionIconUri);
        grid.Children.Add(icon);

        var champion = new TextBlock
        {
            Text = row.DisplayChampion,
            Foreground = (Brush)FindResource("TextBrush"),
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
        };
        if (row.IsLocal)
            champion.Inlines.Add(new System.Windows.Documents.Run("  " + Loc.I.T.Light.LiveGame.You)
            {
                Foreground = (Brush)FindResource("AccentGoldBright"),
                FontSize = 10,
                FontWeight = FontWeights.Bold,
            });
        var who = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        who.Children.Add(champion);
        who.Children.Add(new TextBlock
        {
            Text = string.Join("  ·  ", new[] { row.PositionLabel, row.SummonerName }.Where(s => s.Length > 0)),
            Foreground = (Brush)FindResource("TextMutedBrush"),
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
        });
        Grid.SetColumn(who, 1);
        grid.Children.Add(who);

        var rank = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
        rank.Children.Add(new TextBlock
        {
            Text = row.Rank.Label,
            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(row.Rank.ColorHex)),
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Right,
        });
        if (row.Rank.Detail.Length > 0)
            rank.Children.Add(new TextBlock
            {
                Text = row.Rank.Detail,
                Foreground = (Brush)FindResource("TextDimBrush"),
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 10,
                HorizontalAlignment = HorizontalAlignment.Right,
            });
        Grid.SetColumn(rank, 2);
        grid.Children.Add(rank);

        var card = new Border { Style = (Style)FindResource("BlockBorder"), Margin = new Thickness(0, 0, 0, 6), Child = grid };
        if (row.IsLocal) card.BorderBrush = (Brush)FindResource("AccentGoldBright");
        return card;
    }
}
