/*
 * Builds WPF element trees for a post-game scoreboard from a RiotService.PostGameMatch, holding no
 * state beyond the static brushes and spell map. BuildSymmetric splits participants by TeamId
 * "100" and "200", adds a header, then pairs players by index into rows of mirrored cells around a
 * thin divider. BuildTeamComparison sums per-team totals into proportional two-colour bars. Each
 * player cell is put together from an icon group, an info block and an items row, and the order is
 * flipped per side so the champion portrait always touches the centre. Icons load from Data Dragon
 * URLs built from ddVer, and a failed load leaves a blank or missing image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>
/// Blue (left) vs Red (right) post-game scoreboard. Each cell shows a round 26px champion
/// portrait with its spell icons beside it, full items+trinket, and the player's MVP/ACE badges.
/// </summary>
public static class MatchScoreboard
{
    /// <summary>
    /// Maps summoner spell ids to Data Dragon image file names. An id that is not in this map gets
    /// no spell icon at all, because SpellIcon returns null for it.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<int, string> SpellKeys = new()
    {
        { 1, "SummonerBoost" }, { 3, "SummonerExhaust" }, { 4, "SummonerFlash" },
        { 6, "SummonerHaste" }, { 7, "SummonerHeal" }, { 11, "SummonerSmite" },
        { 12, "SummonerTeleport" }, { 13, "SummonerMana" }, { 14, "SummonerDot" },
        { 21, "SummonerBarrier" }, { 30, "SummonerPoroRecall" },
        { 31, "SummonerPoroThrow" }, { 32, "SummonerSnowball" }, { 39, "SummonerSnowURFSnowball_Mark" }
    };

    /// <summary>
    /// These shared brushes are reused by every element built here. BlueBrush and RedBrush colour
    /// the header badges, the comparison labels and the comparison fills for each team.
    /// </summary>
    private static readonly SolidColorBrush BlueBrush = new(Color.FromRgb( 90, 130, 220));
    private static readonly SolidColorBrush RedBrush  = new(Color.FromRgb(220,  90,  90));
    private static readonly SolidColorBrush DmgBrush  = new(Color.FromRgb(220, 100, 100));
    private static readonly SolidColorBrush MvpBg     = new(Color.FromRgb(232, 163,  23));
    private static readonly SolidColorBrush AceBg     = new(Color.FromRgb(127, 119, 221));
    private static readonly SolidColorBrush NeutralBg = new(Color.FromArgb(38, 255, 255, 255));
    private static readonly SolidColorBrush NeutralBd = new(Color.FromArgb(48, 255, 255, 255));
    private static readonly SolidColorBrush NeutralFg = new(Color.FromRgb(205, 205, 220));
    private static readonly SolidColorBrush DarkFg    = new(Color.FromRgb( 26,  26,  26));

    public static UIElement BuildSymmetric(RiotService.PostGameMatch match, string ddVer)
    {
        // A participant whose TeamId is neither "100" nor "200" appears in neither column.
        var blue = match.AllParticipants.Where(p => p.TeamId == "100").ToList();
        var red = match.AllParticipants.Where(p => p.TeamId == "200").ToList();
        // The maximum is taken across both teams, so every damage bar is scaled against the top
        // damage dealer of the match. The Count check is needed because Max throws on an empty
        // sequence.
        int maxDmg = match.AllParticipants.Count > 0
            ? match.AllParticipants.Max(p => p.TotalDamage) : 0;
        // This clamp keeps the ratio in BuildInfoBlock from dividing by zero. When every player
        // dealt 0 damage, every bar ratio comes out as 0.
        if (maxDmg <= 0) maxDmg = 1;

        // A participant missing from the badge dictionary gets an empty list, so BuildInfoBlock
        // adds no badge row for that player.
        var badges = MatchBadges.Compute(match);
        List<MatchBadges.Badge> BadgesOf(RiotService.PostGameParticipant p) =>
            badges.TryGetValue(p, out var b) ? b : new List<MatchBadges.Badge>();

        var panel = new StackPanel();
        panel.Children.Add(BuildHeader(blue, red));

        // The row count follows the larger team. For example, with 5 blue and 4 red players there
        // are 5 rows, and the last row has only a blue cell and the divider.
        int rowCount = Math.Max(blue.Count, red.Count);
        for (int i = 0; i < rowCount; i++)
        {
            var row = new Grid { Margin = new Thickness(0, 0, 0, 2) };
            // The Star, Auto, Star layout gives both halves equal width whatever their content,
            // and the divider takes only its own width in the middle.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            if (i < blue.Count)
            {
                var p = blue[i];
                // The cell is highlighted when this participant equals match.LocalPlayer.
                var cell = BuildPlayerCell(p, p == match.LocalPlayer, maxDmg, ddVer, BadgesOf(p), leftSide: true);
                Grid.SetColumn(cell, 0);
                row.Children.Add(cell);
            }

            var divider = new Border
            {
                Width = 2,
                Background = new SolidColorBrush(Color.FromArgb(45, 255, 255, 255)),
                Margin = new Thickness(8, 1, 8, 1),
                CornerRadius = new CornerRadius(1)
            };
            Grid.SetColumn(divider, 1);
            row.Children.Add(divider);

            if (i < red.Count)
            {
                var p = red[i];
                var cell = BuildPlayerCell(p, p == match.LocalPlayer, maxDmg, ddVer, BadgesOf(p), leftSide: false);
                Grid.SetColumn(cell, 2);
                row.Children.Add(cell);
            }

            panel.Children.Add(row);
        }

        return panel;
    }

    public static UIElement BuildTeamComparison(RiotService.PostGameMatch match)
    {
        var blue = match.AllParticipants.Where(p => p.TeamId == "100").ToList();
        var red = match.AllParticipants.Where(p => p.TeamId == "200").ToList();

        // Int truncates toward zero, so 12.9 becomes "12". K divides by 1000 with one decimal, so
        // 15234 becomes "15.2k" using the culture's decimal separator.
        string Int(double v) => ((int)v).ToString(Loc.I.Culture);
        string K(double v) => string.Format(Loc.I.Culture, "{0:F1}k", v / 1000.0);

        var t = Loc.I.T.Stats.Scoreboard;
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock
        {
            Text = t.ComparisonTitle,
            Foreground = new SolidColorBrush(Color.FromRgb(180, 180, 200)),
            FontSize = 12, FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 8), HorizontalAlignment = HorizontalAlignment.Center
        });
        // Kills and vision are shown as whole numbers, while gold and damage are shown in
        // thousands.
        panel.Children.Add(ComparisonRow(t.RowKills, blue.Sum(p => p.Kills), red.Sum(p => p.Kills), Int));
        panel.Children.Add(ComparisonRow(t.RowGold, blue.Sum(p => p.Gold), red.Sum(p => p.Gold), K));
        panel.Children.Add(ComparisonRow(t.RowDamageDealt, blue.Sum(p => p.TotalDamage), red.Sum(p => p.TotalDamage), K));
        panel.Children.Add(ComparisonRow(t.RowDamageTaken, blue.Sum(p => p.TotalDamageTaken), red.Sum(p => p.TotalDamageTaken), K));
        panel.Children.Add(ComparisonRow(t.RowVision, blue.Sum(p => p.VisionScore), red.Sum(p => p.VisionScore), Int));

        return new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(28, 28, 48)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 12, 14, 12),
            Margin = new Thickness(0, 0, 0, 14),
            Child = panel
        };
    }

    /// <summary>
    /// Builds a label above a three-column grid. Fixed 50px value labels sit on each side of a
    /// track, and the track is split between the teams in proportion to their values.
    /// </summary>
    private static UIElement ComparisonRow(string label, double blueVal, double redVal, Func<double, string> fmt)
    {
        var outer = new StackPanel { Margin = new Thickness(0, 0, 0, 7) };
        outer.Children.Add(new TextBlock
        {
            Text = label,
            Foreground = new SolidColorBrush(Color.FromRgb(150, 150, 170)),
            FontSize = 10, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 2)
        });

        var bar = new Grid();
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

        var blueLabel = new TextBlock
        {
            Text = fmt(blueVal), Foreground = BlueBrush,
            FontSize = 11, FontWeight = FontWeights.Bold,
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(blueLabel, 0);
        bar.Children.Add(blueLabel);

        // The star weights come straight from the totals. For example, blue 30 and red 10 give a
        // 3:1 split, so blue fills 75% of the track. When the sum is zero or less, both weights
        // become 1 so the track shows an even split instead of nothing.
        double blueWeight = blueVal;
        double redWeight = redVal;
        if (blueWeight + redWeight <= 0) { blueWeight = 1; redWeight = 1; }

        var track = new Grid { Height = 9, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
        track.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(blueWeight, GridUnitType.Star) });
        track.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(redWeight, GridUnitType.Star) });

        // Only the outer corners are rounded, so the two fills read as one bar. A side with weight
        // 0 gets a zero-width column, and the other fill takes the whole track.
        var blueFill = new Border { Background = BlueBrush, CornerRadius = new CornerRadius(4, 0, 0, 4) };
        var redFill = new Border { Background = RedBrush, CornerRadius = new CornerRadius(0, 4, 4, 0) };
        Grid.SetColumn(blueFill, 0);
        Grid.SetColumn(redFill, 1);
        track.Children.Add(blueFill);
        track.Children.Add(redFill);

        Grid.SetColumn(track, 1);
        bar.Children.Add(track);

        var redLabel = new TextBlock
        {
            Text = fmt(redVal), Foreground = RedBrush,
            FontSize = 11, FontWeight = FontWeights.Bold,
            HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(redLabel, 2);
        bar.Children.Add(redLabel);

        outer.Children.Add(bar);
        return outer;
    }

    private static UIElement BadgeChip(MatchBadges.Badge b)
    {
        // The badge kind picks the style: MVP gets a gold chip with dark text, ACE a purple chip
        // with white text, and any other kind a translucent chip that also gets a thin border
        // further down.
        bool mvp = b.Kind == MatchBadges.Kind.Mvp;
        bool ace = b.Kind == MatchBadges.Kind.Ace;
        var chip = new Border
        {
            Background = mvp ? MvpBg : ace ? AceBg : NeutralBg,
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(5, 0, 5, 1),
            Margin = new Thickness(0, 0, 3, 0),
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = MatchBadges.Describe(b.Kind),
            Child = new TextBlock
            {
                Text = b.Label,
                Foreground = mvp ? DarkFg : ace ? Brushes.White : NeutralFg,
                FontSize = 8.5,
                FontWeight = FontWeights.Bold
            }
        };
        if (!mvp && !ace) { chip.BorderBrush = NeutralBd; chip.BorderThickness = new Thickness(1); }
        return chip;
    }

    private static UIElement BuildHeader(List<RiotService.PostGameParticipant> teamA,
                                         List<RiotService.PostGameParticipant> teamB)
    {
        // The win state is read from the first blue participant, and red is shown as the opposite.
        // With an empty blue list the default is true, so blue shows Victory and red shows Defeat.
        bool teamAWon = teamA.FirstOrDefault()?.Win ?? true;

        var grid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var t = Loc.I.T.Stats.Scoreboard;
        var blueBlock = TeamHeaderBlock(teamA, t.TeamBlue, BlueBrush, teamAWon, leftSide: true);
        Grid.SetColumn(blueBlock, 0);
        grid.Children.Add(blueBlock);

        var vs = new TextBlock
        {
            Text = t.Versus,
            Foreground = new SolidColorBrush(Color.FromRgb(150, 150, 170)),
            FontSize = 11, FontWeight = FontWeights.Bold,
            Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(vs, 1);
        grid.Children.Add(vs);

        var redBlock = TeamHeaderBlock(teamB, t.TeamRed, RedBrush, !teamAWon, leftSide: false);
        Grid.SetColumn(redBlock, 2);
        grid.Children.Add(redBlock);

        return grid;
    }

    private static UIElement TeamHeaderBlock(List<RiotService.PostGameParticipant> team, string label,
                                             SolidColorBrush brush, bool won, bool leftSide)
    {
        // The left block is right-aligned and the right block left-aligned, so both hug the
        // central versus text.
        var outer = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = leftSide ? HorizontalAlignment.Right : HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };

        var victoryBadge = new Border
        {
            Background = brush, CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2), VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = won ? Loc.I.T.Stats.Scoreboard.Victory : Loc.I.T.Stats.Scoreboard.Defeat,
                Foreground = Brushes.White, FontSize = 11, FontWeight = FontWeights.Bold
            }
        };

        var teamLabel = new TextBlock
        {
            Text = string.Format(Loc.I.T.Stats.Scoreboard.TeamHeader, label, team.Sum(p => p.Kills)),
            Foreground = Brushes.White, FontSize = 12, FontWeight = FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };

        // The child order is mirrored so the Victory or Defeat badge sits next to the centre on
        // both sides.
        if (leftSide)
        {
            teamLabel.Margin = new Thickness(0, 0, 8, 0);
            outer.Children.Add(teamLabel);
            outer.Children.Add(victoryBadge);
        }
        else
        {
            teamLabel.Margin = new Thickness(8, 0, 0, 0);
            outer.Children.Add(victoryBadge);
            outer.Children.Add(teamLabel);
        }
        return outer;
    }

    private static Border BuildPlayerCell(RiotService.PostGameParticipant p, bool isLocal,
                                          int maxDmg, string ddVer,
                                          List<MatchBadges.Badge> badges, bool leftSide)
    {
        // The local player's cell gets a tinted background. All other cells get a faint white
        // wash.
        var cell = new Border
        {
            Background = isLocal
                ? new SolidColorBrush(Color.FromArgb(46, 124, 131, 253))
                : new SolidColorBrush(Color.FromArgb(12, 255, 255, 255)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(18, 255, 255, 255)),
            BorderThickness = new Thickness(0, 0, 0, 1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 4, 6, 4),
            Margin = new Thickness(0, 0, 0, 0)
        };

        var dock = new Grid();
        dock.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        dock.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        dock.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // On the left side the icon group puts spells before the portrait. Since the group sits in
        // the rightmost column, the portrait ends up next to the divider.
        var iconGroup = BuildIconGroup(p, ddVer, champNearCenterRight: leftSide);
        var infoBlock = BuildInfoBlock(p, isLocal, maxDmg, badges, leftSide);
        var itemsRow = BuildItemsRow(p, ddVer, leftSide);

        // The column order is mirrored: the left cell runs items, info, icons and the right cell
        // runs icons, info, items. The info block always takes the star column and absorbs the
        // spare width.
        if (leftSide)
        {
            Grid.SetColumn(itemsRow, 0);
            Grid.SetColumn(infoBlock, 1);
            Grid.SetColumn(iconGroup, 2);
        }
        else
        {
            Grid.SetColumn(iconGroup, 0);
            Grid.SetColumn(infoBlock, 1);
            Grid.SetColumn(itemsRow, 2);
        }
        // Children are added in a fixed order. Only the column assignments above decide where each
        // one appears.
        dock.Children.Add(iconGroup);
        dock.Children.Add(infoBlock);
        dock.Children.Add(itemsRow);

        cell.Child = dock;
        return cell;
    }

    private static UIElement BuildIconGroup(RiotService.PostGameParticipant p, string ddVer, bool champNearCenterRight)
    {
        var group = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };

        // The ellipse clip, centred at 13,13 with radius 13, matches the 26x26 size and turns the
        // square portrait into a circle.
        var champImg = new Image
        {
            Width = 26, Height = 26, Stretch = Stretch.UniformToFill,
            VerticalAlignment = VerticalAlignment.Center,
            Clip = new EllipseGeometry(new Point(13, 13), 13, 13)
        };
        // With no URL, or if creating the bitmap throws, the image keeps no source but still takes
        // its 26px of space.
        if (!string.IsNullOrEmpty(p.IconUrl))
        {
            try { champImg.Source = new BitmapImage(new Uri(p.IconUrl)); } catch { /* icon fetch failure */ }
        }

        var spells = new StackPanel
        {
            Orientation = Orientation.Vertical,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 3, 0)
        };
        // Each unmapped spell id is skipped, so the spell column holds between zero and two icons.
        var s1 = SpellIcon(p.Summoner1Id, ddVer);
        var s2 = SpellIcon(p.Summoner2Id, ddVer);
        if (s1 != null) spells.Children.Add(s1);
        if (s2 != null) spells.Children.Add(s2);

        if (champNearCenterRight)
        {
            group.Children.Add(spells);
            group.Children.Add(champImg);
        }
        else
        {
            group.Children.Add(champImg);
            group.Children.Add(spells);
        }
        return group;
    }

    private static Image? SpellIcon(int spellId, string ddVer)
    {
        // An unknown id returns null, and the caller skips it instead of showing a blank square.
        if (!SpellKeys.TryGetValue(spellId, out var spellKey)) return null;
        var img = new Image
        {
            Width = 12, Height = 12, Stretch = Stretch.UniformToFill,
            Margin = new Thickness(0, 1, 0, 1)
        };
        // If building the URI or bitmap throws here, the icon is dropped entirely. This differs
        // from item icons, which keep an empty image in that case.
        try
        {
            img.Source = new BitmapImage(new Uri(
                $"https://ddragon.leagueoflegends.com/cdn/{ddVer}/img/spell/{spellKey}.png"));
        }
        catch { return null; }
        // The rounded clip is applied only once the source has been set without error.
        img.Clip = new RectangleGeometry(new Rect(0, 0, 12, 12), 2, 2);
        return img;
    }

    private static UIElement BuildInfoBlock(RiotService.PostGameParticipant p, bool isLocal,
                                            int maxDmg, List<MatchBadges.Badge> badges, bool leftSide)
    {
        // Text and badges are aligned toward the centre divider: right-aligned on the left side
        // and left-aligned on the right.
        var align = leftSide ? TextAlignment.Right : TextAlignment.Left;
        var hAlign = leftSide ? HorizontalAlignment.Right : HorizontalAlignment.Left;

        var stack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 6, 0)
        };

        // The champion name is shown in place of the summoner name when the summoner name is null
        // or empty.
        stack.Children.Add(new TextBlock
        {
            Text = string.IsNullOrEmpty(p.SummonerName) ? p.ChampionName : p.SummonerName,
            Foreground = isLocal ? Brushes.White : new SolidColorBrush(Color.FromRgb(200, 200, 215)),
            FontWeight = isLocal ? FontWeights.Bold : FontWeights.Normal,
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextAlignment = align
        });

        // With no badges no wrap panel is added, so no empty gap appears between the name and the
        // stats.
        if (badges.Count > 0)
        {
            var badgeWrap = new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = hAlign,
                Margin = new Thickness(0, 1, 0, 1)
            };
            foreach (var b in badges) badgeWrap.Children.Add(BadgeChip(b));
            stack.Children.Add(badgeWrap);
        }

        // PlayerLine receives the K/D/A string, CS, gold in thousands with one decimal, vision
        // score, and damage in thousands. For example, Gold 12345 is shown as "12.3".
        stack.Children.Add(new TextBlock
        {
            Text = string.Format(Loc.I.Culture, Loc.I.T.Stats.Scoreboard.PlayerLine,
                $"{p.Kills}/{p.Deaths}/{p.Assists}", p.CS, (p.Gold / 1000.0).ToString("F1", Loc.I.Culture),
                p.VisionScore, (p.TotalDamage / 1000.0).ToString("F1", Loc.I.Culture)),
            Foreground = new SolidColorBrush(Color.FromRgb(150, 150, 170)),
            FontSize = 9,
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextAlignment = align,
            Margin = new Thickness(0, 1, 0, 2)
        });

        // The ratio is this player's damage over the match maximum. For example, 24000 over 30000
        // gives 0.8, and the top damage dealer gets 1.0, a full bar.
        var ratio = (double)p.TotalDamage / maxDmg;
        var barTrack = new Border
        {
            Height = 4,
            Background = new SolidColorBrush(Color.FromArgb(55, 220, 100, 100)),
            CornerRadius = new CornerRadius(2)
        };
        var bar = new Border
        {
            Height = 4,
            Background = DmgBrush,
            CornerRadius = new CornerRadius(2),
            HorizontalAlignment = hAlign
        };
        // The track's width is only known after layout, so the fill width is set on each
        // SizeChanged as the track width times the ratio. hAlign makes the fill grow outward from
        // the centre side. Until the first SizeChanged the fill has no set width.
        barTrack.SizeChanged += (_, e) => bar.Width = e.NewSize.Width * ratio;

        // Both borders share the grid's single cell, so the fill is drawn over the track.
        var barGrid = new Grid();
        barGrid.Children.Add(barTrack);
        barGrid.Children.Add(bar);

        stack.Children.Add(barGrid);
        return stack;
    }

    private static UIElement BuildItemsRow(RiotService.PostGameParticipant p, string ddVer, bool leftSide)
    {
        // Six items + trinket, rendered slot by slot with empty placeholders.
        var slots = new List<UIElement>();
        // Up to six ItemIds entries are drawn. Slots past the list's Count become placeholders,
        // and any entries beyond six are ignored.
        for (int i = 0; i < 6; i++)
            slots.Add(i < p.ItemIds.Count ? ItemIcon(p.ItemIds[i], ddVer) : EmptyItemSlot());
        // The trinket is drawn only when TrinketId is positive. Otherwise the seventh slot is a
        // placeholder.
        slots.Add(p.TrinketId > 0 ? ItemIcon(p.TrinketId, ddVer) : EmptyItemSlot());

        // Reversing the slots on the right side mirrors the left layout. The trinket ends up next
        // to the info block and the first item at the cell's outer edge on both sides.
        if (!leftSide) slots.Reverse();

        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 4, 0)
        };
        foreach (var s in slots) row.Children.Add(s);
        return row;
    }

    private static UIElement ItemIcon(int itemId, string ddVer)
    {
        var img = new Image
        {
            Width = 18, Height = 18, Stretch = Stretch.UniformToFill,
            Margin = new Thickness(1, 0, 1, 0)
        };
        // If the bitmap cannot be created, the image stays empty but keeps its 18px slot, so the
        // row does not shift.
        try
        {
            img.Source = new BitmapImage(new Uri(
                $"https://ddragon.leagueoflegends.com/cdn/{ddVer}/img/item/{itemId}.png"));
        }
        catch { /* item icon fetch failure */ }
        // The clip's corner radius matches the placeholder's CornerRadius of 3, so filled and
        // empty slots have the same shape.
        img.Clip = new RectangleGeometry(new Rect(0, 0, 18, 18), 3, 3);
        return img;
    }

    /// <summary>
    /// The placeholder uses the same 18px size and 1px side margins as ItemIcon, so rows of items
    /// line up across players.
    /// </summary>
    private static UIElement EmptyItemSlot() => new Border
    {
        Width = 18, Height = 18,
        Margin = new Thickness(1, 0, 1, 0),
        CornerRadius = new CornerRadius(3),
        Background = new SolidColorBrush(Color.FromArgb(36, 0, 0, 0)),
        BorderBrush = new SolidColorBrush(Color.FromArgb(28, 255, 255, 255)),
        BorderThickness = new Thickness(1)
    };
}
