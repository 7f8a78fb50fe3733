using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

// ============================================================
// Detail of one match, opened from a row of MatchHistoryView (Home tab).
// Back button, result, stat chips and badges of the player, the shared
// scoreboard, progression chart from the timeline, item purchases and a
// team table. All text from Loc.I.T.Stats.Detail.
// ============================================================
public partial class MatchDetailView : UserControl, ILocalizable
{
    public event Action? BackRequested;

    private readonly RiotService.PostGameMatch _match;
    private int _metric; // 0 gold, 1 XP, 2 level, 3 CS

    // The local player is already resolved from the puuid by RiotService.GetMatchAsync.
    public MatchDetailView(RiotService.PostGameMatch match, string puuid)
    {
        InitializeComponent();
        _match = match;
        Build();
    }

    public void RelocalizeUi() => Build();

    private void Back_Click(object sender, RoutedEventArgs e) => BackRequested?.Invoke();

    private Brush Res(string key) => (Brush)FindResource(key);

    private static string K(int v) => string.Format(Loc.I.Culture, Loc.I.T.Stats.Detail.ThousandsShort,
        (v / 1000.0).ToString("F1", Loc.I.Culture));

    private void Build()
    {
        var D = Loc.I.T.Stats.Detail;
        var lp = _match.LocalPlayer;
        BackBtn.Content = D.Back;
        ResultText.Text = _match.Win ? D.Victory : D.Defeat;
        ResultBadge.Background = Res(_match.Win ? "GreenBrush" : "RedBrush");

        Body.Children.Clear();
        if (lp != null) Body.Children.Add(BuildChips(lp));
        Body.Children.Add(MatchScoreboard.BuildSymmetric(_match, _match.DdragonVersion));
        Body.Children.Add(MatchScoreboard.BuildTeamComparison(_match));
        Body.Children.Add(BuildProgress(lp));
        if (lp != null && lp.ItemEvents.Count > 0) Body.Children.Add(BuildPurchases(lp));
        Body.Children.Add(BuildTeamTable(lp));
    }

    private TextBlock Title(string text) => new()
    {
        Text = text, Foreground = Res("TextBrush"), FontSize = 14, FontWeight = FontWeights.Bold,
        Margin = new Thickness(0, 0, 0, 8),
    };

    // ── Chips ──

    private UIElement BuildChips(RiotService.PostGameParticipant p)
    {
        var D = Loc.I.T.Stats.Detail;
        var chips = new WrapPanel { Margin = new Thickness(0, 0, 0, 12) };
        void Chip(string label, string value, string? tip = null)
        {
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock { Text = value, Foreground = Res("TextBrush"), FontSize = 16, FontWeight = FontWeights.Bold });
            stack.Children.Add(new TextBlock { Text = label, Foreground = Res("TextMutedBrush"), FontSize = 10 });
            chips.Children.Add(new Border
            {
                Background = Res("PanelBrush"), BorderBrush = Res("BorderColor"), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6), Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(0, 0, 6, 6), ToolTip = tip, Child = stack,
            });
        }

        Chip(D.StatChampion, p.ChampionName);
        Chip(D.StatKdaRaw, $"{p.Kills}/{p.Deaths}/{p.Assists}");
        Chip(D.StatKda, p.Deaths == 0 ? D.PerfectKda : p.KDA.ToString("F2", Loc.I.Culture));
        Chip(D.StatCs, p.CS.ToString(Loc.I.Culture));
        Chip(D.StatGold, K(p.Gold));
        Chip(D.StatDamage, K(p.TotalDamage));
        if (p.PentaKills > 0) Chip(D.StatPenta, p.PentaKills.ToString(Loc.I.Culture));
        if (p.QuadraKills > 0) Chip(D.StatQuadra, p.QuadraKills.ToString(Loc.I.Culture));
        if (p.TripleKills > 0) Chip(D.StatTriple, p.TripleKills.ToString(Loc.I.Culture));
        if (MatchBadges.Compute(_match).TryGetValue(p, out var badges))
            foreach (var b in badges) Chip(b.Label, "🏅", MatchBadges.Describe(b.Kind));
        return chips;
    }

    // ── Progress chart: the player against the average of their team ──

    private UIElement BuildProgress(RiotService.PostGameParticipant? lp)
    {
        var D = Loc.I.T.Stats.Detail;
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
        panel.Children.Add(Title(D.ChartTitle));
        if (lp == null || _match.Timeline.Count == 0)
        {
            panel.Children.Add(new TextBlock { Text = D.ProgressUnavailable, Foreground = Res("TextMutedBrush") });
            return panel;
        }

        int me = lp.ParticipantId - 1;
        var mates = _match.AllParticipants.Where(p => p.TeamId == lp.TeamId).Select(p => p.ParticipantId - 1).ToList();
        static double At(int[] values, int i) => i >= 0 && i < values.Length ? values[i] : 0;

        var canvas = new Canvas { Height = 160, ClipToBounds = true, Background = Res("PanelBrush") };
        void Draw()
        {
            canvas.Children.Clear();
            Func<RiotService.TimelineFrame, int[]> sel = _metric switch
            {
                1 => f => f.PlayerXp, 2 => f => f.PlayerLevel, 3 => f => f.PlayerCs, _ => f => f.PlayerGold,
            };
            var you = _match.Timeline.Select(f => At(sel(f), me)).ToList();
            var avg = _match.Timeline.Select(f => mates.Average(i => At(sel(f), i))).ToList();
            double max = Math.Max(1, you.Concat(avg).Max());
            canvas.Children.Add(Curve(avg, max, canvas, Res("TextDimBrush")));
            canvas.Children.Add(Curve(you, max, canvas, Res("AccentPurple")));
        }
        canvas.SizeChanged += (_, _) => Draw();

        var metrics = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        string[] names = { D.MetricGold, D.MetricXp, D.MetricLevel, D.MetricCs };
        for (int i = 0; i < names.Length; i++)
        {
            int index = i;
            var btn = new Button
            {
                Content = names[i], Style = (Style)FindResource("NeutralBtn"), FontSize = 11,
                Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 0, 6, 0),
                FontWeight = i == _metric ? FontWeights.Bold : FontWeights.Normal,
            };
            btn.Click += (_, _) =>
            {
                _metric = index;
                foreach (Button b in metrics.Children) b.FontWeight = FontWeights.Normal;
                btn.FontWeight = FontWeights.Bold;
                Draw();
            };
            metrics.Children.Add(btn);
        }

        var legend = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
        legend.Children.Add(new TextBlock { Text = "● " + D.LegendYou, Foreground = Res("AccentPurple"), Margin = new Thickness(0, 0, 12, 0) });
        legend.Children.Add(new TextBlock { Text = "● " + D.LegendTeamAverage, Foreground = Res("TextDimBrush") });

        panel.Children.Add(metrics);
        panel.Children.Add(canvas);
        panel.Children.Add(legend);
        return panel;
    }

    private static Polyline Curve(List<double> values, double max, Canvas canvas, Brush brush)
    {
        double w = canvas.ActualWidth, h = canvas.ActualHeight;
        var line = new Polyline { Stroke = brush, StrokeThickness = 2 };
        for (int i = 0; i < values.Count; i++)
            line.Points.Add(new Point(values.Count > 1 ? i * w / (values.Count - 1) : 0, h - values[i] / max * (h - 4)));
        return line;
    }

    // ── Item purchases of the player, in order ──

    private UIElement BuildPurchases(RiotService.PostGameParticipant lp)
    {
        var D = Loc.I.T.Stats.Detail;
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
        panel.Children.Add(Title(Loc.I.T.Analysis.PostGame.ColItems));
        var wrap = new WrapPanel();
        foreach (var ev in lp.ItemEvents.Where(e => e.Type != "UNDONE"))
        {
            var name = DDragonItemService.Items.FirstOrDefault(i => i.Id == ev.ItemId)?.Name ?? ev.ItemId.ToString();
            bool sold = ev.Type == "SOLD";
            var icon = MatchHistoryView.BuildItemIcon(ev.ItemId, _match.DdragonVersion, 26);
            if (sold) icon.Opacity = 0.4;
            var cell = new StackPanel { Margin = new Thickness(0, 0, 4, 4), ToolTip = sold ? string.Format(D.ItemSold, name) : name };
            cell.Children.Add(icon);
            cell.Children.Add(new TextBlock
            {
                Text = $"{ev.Ts / 60000}:{ev.Ts / 1000 % 60:D2}", FontSize = 9,
                Foreground = Res("TextMutedBrush"), HorizontalAlignment = HorizontalAlignment.Center,
            });
            wrap.Children.Add(cell);
        }
        panel.Children.Add(wrap);
        return panel;
    }

    // ── Team table: the player's team, VS, the other team ──

    private UIElement BuildTeamTable(RiotService.PostGameParticipant? lp)
    {
        var D = Loc.I.T.Stats.Detail;
        string team = lp?.TeamId ?? "100";
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
        panel.Children.Add(Row(new[] { "", D.ColKda, D.ColKillParticipation, D.ColTank, D.ColCs, D.ColVision,
            D.ColDamage, D.ColGold, D.ColWards, D.ColAssists }, Res("AccentPurple"), true));
        foreach (var p in _match.AllParticipants.Where(p => p.TeamId == team)) panel.Children.Add(PlayerRow(p, p == lp));
        panel.Children.Add(new TextBlock
        {
            Text = D.Versus, Foreground = Res("TextMutedBrush"), FontWeight = FontWeights.Bold,
            HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 4),
        });
        foreach (var p in _match.AllParticipants.Where(p => p.TeamId != team)) panel.Children.Add(PlayerRow(p, false));
        return panel;
    }

    private UIElement PlayerRow(RiotService.PostGameParticipant p, bool isLocal)
    {
        var c = Loc.I.Culture;
        var row = Row(new[]
        {
            p.ChampionName,
            p.Deaths == 0 ? Loc.I.T.Stats.Detail.PerfectKda : p.KDA.ToString("F2", c),
            (_match.KillParticipation(p) * 100).ToString("F0", c),
            K(p.TotalDamageTaken), p.CS.ToString(c), p.VisionScore.ToString(c), K(p.TotalDamage),
            K(p.Gold), p.WardsPlaced.ToString(c), p.Assists.ToString(c),
        }, Res(isLocal ? "TextBrush" : "TextMutedBrush"), isLocal);
        if (isLocal) row.Background = Res("PanelBrush");
        return row;
    }

    private static Grid Row(string[] cells, Brush fg, bool bold)
    {
        var grid = new Grid { Margin = new Thickness(0, 1, 0, 1) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
        for (int i = 1; i < cells.Length; i++)
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        for (int i = 0; i < cells.Length; i++)
        {
            var cell = new TextBlock
            {
                Text = cells[i], Foreground = fg, FontSize = 11, Padding = new Thickness(4, 3, 4, 3),
                FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
                TextAlignment = i == 0 ? TextAlignment.Left : TextAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            Grid.SetColumn(cell, i);
            grid.Children.Add(cell);
        }
        return grid;
    }
}
