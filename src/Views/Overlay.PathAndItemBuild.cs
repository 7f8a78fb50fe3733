/*
 * Builds three parts of the game overlay: the timeline's live bars and marker chips, the jungle
 * path panel (a minimap drawing plus a step list), and the item build panel with its build
 * selector. UpdatePathOverlay decides visibility from game time, display config and the champion's
 * active path. It redraws the minimap only when the canvas width or path id changes, tracked
 * through _lastMinimapSize, _lastDrawnPathId and _pathMinimapLoaded. UpdateItemBuildOverlay resets
 * the selection on a champion change and skips rendering while a key made of selection, selector
 * state and active build ids is unchanged; button clicks clear that key so they show at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Interop;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using P = System.Windows.Point;

namespace Logiciel_Assistant_LOL.Views;

public partial class Overlay
{
    // ══════════════════════════════════════════════════════════════════
    // Timeline
    // ══════════════════════════════════════════════════════════════════

    private void DrawLiveBar(EpicState st, double rowY, double arrowX, double now, string iconPath, Color color)
    {
        // When LiveSinceGameTime is null the birth time equals now, so the bar starts at arrowX
        // and shrinks to its 1-pixel minimum width.
        var birthTime = st.LiveSinceGameTime ?? now;
        // Scroll exactly like the background beats: half a pixel per second
        double barStart = arrowX + (birthTime - now) * TimelinePxPerSecond;
        // The bar start is arrowX minus age times the rate, so an old objective would start left
        // of the canvas; it is clamped to 0. For example, arrowX 100 and an age of 300 s at 0.5
        // px/s give −50, which becomes 0 with width 100.
        if (barStart < 0) barStart = 0;

        // The bar runs from its start to the arrow, and Math.Max keeps a just-born bar at least 1
        // px wide so it stays visible.
        var barWidth = Math.Max(1.0, arrowX - barStart);
        var bar = new Rectangle
        {
            Width  = barWidth,
            Height = 6,
            RadiusX = 3, RadiusY = 3,
            Fill = new SolidColorBrush(Color.FromArgb(200, color.R, color.G, color.B))
        };
        Canvas.SetLeft(bar, barStart);
        // The bar is 6 px tall, so a top of rowY − 3 centers it vertically on the row line.
        Canvas.SetTop(bar, rowY - 3);
        TimelineCanvas.Children.Add(bar);

        // Live icon at the start of the bar
        var liveIcon = BuildEpicIcon(iconPath);
        // The icon is not yet in the visual tree, so Measure must run before DesiredSize is read;
        // the icon is then centered on the bar's start point.
        liveIcon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Canvas.SetLeft(liveIcon, barStart - liveIcon.DesiredSize.Width / 2);
        Canvas.SetTop(liveIcon, rowY - liveIcon.DesiredSize.Height / 2);
        TimelineCanvas.Children.Add(liveIcon);
    }

    private Image BuildEpicIcon(string iconPath)
    {
        // Every epic icon is a fixed 20×20 image, so the timeline and the chips stay aligned
        // whatever the source image size.
        var icon = new Image
        {
            Source = LoadImageSource(iconPath),
            Width = 20, Height = 20,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // High-quality scaling keeps larger source images legible when shrunk to 20 px.
        RenderOptions.SetBitmapScalingMode(icon, BitmapScalingMode.HighQuality);
        return icon;
    }

    // Colored card holding icon over timer, to stay visible in spawn and activity
    private Border BuildMarkerChip(string iconPath, string timerText, Color color)
    {
        // The icon sits above the timer text, both centered, so the chip's width follows the wider
        // of the two.
        var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        stack.Children.Add(BuildEpicIcon(iconPath));
        stack.Children.Add(new TextBlock
        {
            Text = timerText,
            Foreground = Brushes.White, FontSize = 10, FontWeight = FontWeights.Bold,
            HorizontalAlignment = HorizontalAlignment.Center, TextAlignment = TextAlignment.Center
        });
        // Only the 1 px border carries the identity color; the transparent background lets the
        // timeline show through.
        return new Border
        {
            Background = Brushes.Transparent,
            BorderBrush = new SolidColorBrush(color),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4, 2, 4, 2),
            Child = stack
        };
    }

    // Dragon identity color, with a gold fallback
    private static Color TimelineDragonColor(EpicState dragon)
    {
        // An invalid hex string makes ConvertFromString throw; the empty catch drops it, and the
        // method falls through to the gold fallback.
        if (!string.IsNullOrEmpty(dragon.ColorHex))
            try { return (Color)ColorConverter.ConvertFromString(dragon.ColorHex); }
            catch { }
        return Color.FromRgb(255, 215, 0);
    }

    // ══════════════════════════════════════════════════════════════════
    // Jungle path overlay
    // ══════════════════════════════════════════════════════════════════

    private void UpdatePathOverlay()
    {
        var cfg = DisplayConfig;

        // After 240 s of game time both path panels are hidden, unless the minimap debug flag
        // keeps them on screen for testing.
        if (Services.LiveGameService.GetGameTime() > 240 && !_minimapDebug)
        {
            PathMinimapPanel.Visibility = Visibility.Collapsed;
            PathListPanel.Visibility = Visibility.Collapsed;
            return;
        }

        var champName = LiveGameService.GetLocalPlayerChampion();
        var activePath = JunglePathService.GetActivePathForChampion(champName);

        // A champion without an active path hides both panels and skips all drawing.
        if (activePath == null)
        {
            PathMinimapPanel.Visibility = Visibility.Collapsed;
            PathListPanel.Visibility = Visibility.Collapsed;
            return;
        }

        // ── Minimap ──
        if (cfg.ShowPathMinimap)
        {
            var minimap = CurrentMinimapGeometry();
            // An unknown minimap geometry hides only the minimap panel; the list below is still
            // handled on its own.
            if (minimap.IsKnown)
            {
                PathMinimapPanel.Visibility = Visibility.Visible;
                // Positioning runs on every call, even when the drawing itself is skipped, so the
                // panel follows any geometry change.
                PositionPathMinimap();

                // Redraw only if size changed or path changed.
                var currentSize = PathMinimapCanvas.ActualWidth;
                // A change in canvas width clears the loaded flag, because every projected point
                // and size is scaled by that width.
                if (currentSize != _lastMinimapSize)
                {
                    _lastMinimapSize = currentSize;
                    _pathMinimapLoaded = false;
                }
                // Switching to a different path also forces a redraw with the same size.
                if (_lastDrawnPathId != activePath.Id)
                {
                    _pathMinimapLoaded = false;
                }
                if (!_pathMinimapLoaded) { DrawPathMinimap(activePath); }
            }
            else
            {
                PathMinimapPanel.Visibility = Visibility.Collapsed;
            }
        }
        else
        {
            PathMinimapPanel.Visibility = Visibility.Collapsed;
        }

        // ── List ──
        if (cfg.ShowPathList)
        {
            PathListPanel.Visibility = Visibility.Visible;
            PathListTitle.Text = string.Format(Loc.I.T.Overlay.Hud.PathListTitle, activePath.Name);
            // Unlike the minimap, the list is rebuilt on every call while it is shown.
            UpdatePathListItems(activePath);
            PositionPathListPanel();
        }
        else
        {
            PathListPanel.Visibility = Visibility.Collapsed;
        }
    }

    // ── Editor→minimap projection ──────────────────────────────────────
    //
    // Editor coordinates map linearly onto the minimap, without a rotation, only with a
    // zoom and a pan, then are scaled by the overlay size.

    private static P ProjectOnMinimap(double x, double y, double size)
    {
        // The scale and offset give a fraction of the minimap, which is then multiplied by the
        // pixel size; for instance, a fraction of 0.5 on a 150 px canvas lands at 75 px.
        double ex = EditorToMinimapScaleX * x + EditorToMinimapOffsetX;
        double ey = EditorToMinimapScaleY * y + EditorToMinimapOffsetY;
        return new P(ex * size, ey * size);
    }

    private void DrawPathMinimap(JunglePath path)
    {
        // Before layout gives the canvas a width, ActualWidth is 0, so a 150 px size is used
        // instead.
        double size = PathMinimapCanvas.ActualWidth > 0 ? PathMinimapCanvas.ActualWidth : 150;
        // Marking the path as drawn here keeps UpdatePathOverlay from calling this method again
        // until the size or the path id changes.
        _pathMinimapLoaded = true;
        _lastDrawnPathId = path.Id;
        // Everything drawn earlier is removed, so a redraw never stacks on top of the previous
        // path.
        PathMinimapDrawing.Children.Clear();

        // Draw strokes
        foreach (var stroke in path.Strokes)
        {
            // A stroke with fewer than two points cannot form a line, so it is skipped.
            if (stroke.Points.Count < 2) continue;
            // Thickness is scaled against a 320 px reference with a 1.5 px floor; a thickness of 4
            // on a 160 px canvas gives 2 px.
            var polyline = new Polyline
            {
                Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(stroke.Color)),
                StrokeThickness = Math.Max(1.5, stroke.Thickness * size / 320),
                StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Opacity = 0.85
            };
            foreach (var pt in stroke.Points)
            {
                polyline.Points.Add(ProjectOnMinimap(pt.X, pt.Y, size));
            }
            PathMinimapDrawing.Children.Add(polyline);
        }

        // Camps and position markers
        foreach (var elem in JunglePathService.MinimapCamps(path))
        {
            double camX = elem.X, camY = elem.Y;
            // A camp at exactly (0,0) is treated as having no stored position and is looked up by
            // label in the editor positions; with no match it stays at the origin.
            if (elem.X == 0 && elem.Y == 0)
            {
                if (CampPositionService.EditorPositions.TryGetValue(elem.Label, out var ep))
                {
                    camX = ep.Item1;
                    camY = ep.Item2;
                }
            }
            // Camps are projected, same as the strokes
            var campMarker = ProjectOnMinimap(camX, camY, size);
            double mx = campMarker.X, my = campMarker.Y;
            // The circle's diameter is 1.5 times campSize, and it is offset by half a diameter so
            // that it is centered on the projected point.
            double campSize = size * PathCampRadiusRatio;
            var circleD = campSize * 1.5;
            var circle = new Ellipse
            {
                Width = circleD, Height = circleD,
                Fill = new SolidColorBrush(Color.FromArgb(200, 30, 100, 220)),
                Stroke = new SolidColorBrush(Colors.White), StrokeThickness = 1.2
            };
            Canvas.SetLeft(circle, mx - circleD / 2);
            Canvas.SetTop(circle, my - circleD / 2);
            PathMinimapDrawing.Children.Add(circle);

            // A negative Order means the camp has no step number, so no badge is drawn; a badge
            // grid the same size as the circle centers the number on it.
            if (elem.Order >= 0)
            {
                var badge = new Grid { Width = circleD, Height = circleD, IsHitTestVisible = false };
                badge.Children.Add(new TextBlock
                {
                    Text = elem.Order.ToString(),
                    Foreground = Brushes.White,
                    FontSize = Math.Max(6.0, campSize * 0.7),
                    FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                });
                Canvas.SetLeft(badge, mx - circleD / 2);
                Canvas.SetTop(badge, my - circleD / 2);
                PathMinimapDrawing.Children.Add(badge);
            }

            if (elem.HasSmite)
            {
                // The smite dot is 0.8 times campSize, placed at the circle's upper right: its
                // left edge touches the circle's right edge and it is raised 0.2·campSize above
                // the circle's top.
                var sd = campSize * 0.8;
                var smiteDot = new Ellipse
                {
                    Width = sd, Height = sd,
                    Fill = new SolidColorBrush(Color.FromArgb(220, 255, 140, 0))
                };
                Canvas.SetLeft(smiteDot, mx + circleD / 2);
                Canvas.SetTop(smiteDot, my - circleD / 2 - campSize * 0.2);
                PathMinimapDrawing.Children.Add(smiteDot);
            }
        }

        // Ward/Invade/Gank markers
        foreach (var elem in path.Elements.Where(e => e.Type != PathElementType.Camp && e.Type != PathElementType.Stroke && e.Type != PathElementType.Spell))
        {
            // Every element type except camps, strokes and spells is drawn as a colored dot; Smite
            // elements land here too, and any other type gets grey.
            var marker = ProjectOnMinimap(elem.X, elem.Y, size);
            double mx = marker.X, my = marker.Y;
            // The dot radius is 4 % of the canvas, so a 150 px minimap gives a 6 px radius and a
            // 12 px dot centered on the point.
            double elemSize = size * 0.04;
            var color = elem.Type switch
            {
                PathElementType.Ward   => Color.FromArgb(200, 76, 175, 80),
                PathElementType.Invade => Color.FromArgb(200, 229, 57, 53),
                PathElementType.Gank   => Color.FromArgb(200, 156, 39, 176),
                PathElementType.Smite  => Color.FromArgb(200, 255, 107, 53),
                _                      => Color.FromArgb(200, 150, 150, 150)
            };
            var dot = new Ellipse
            {
                Width = elemSize * 2, Height = elemSize * 2,
                Fill = new SolidColorBrush(color)
            };
            Canvas.SetLeft(dot, mx - elemSize);
            Canvas.SetTop(dot, my - elemSize);
            PathMinimapDrawing.Children.Add(dot);
        }
    }

    private void UpdatePathListItems(JunglePath path)
    {
        // The list is emptied first because this method runs on every refresh.
        PathListItemsPanel.Children.Clear();
        foreach (var elem in JunglePathService.MinimapCamps(path))
        {
            // The list uses the same camp sequence as the minimap, so the step numbers and the
            // circle badges match.
            var label = JunglePathTab.CampLabel(elem.Label);
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            // Numbered camps show "N." in a fixed 18 px column, and unnumbered ones show a bullet,
            // so the labels line up.
            panel.Children.Add(new TextBlock
            {
                Text = elem.Order >= 0 ? $"{elem.Order}." : "•",
                Foreground = new SolidColorBrush(Colors.Gray),
                FontSize = 11, Width = 18,
                VerticalAlignment = VerticalAlignment.Center
            });
            panel.Children.Add(new TextBlock
            {
                Text = label,
                Foreground = new SolidColorBrush(Colors.White),
                FontSize = 11, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0)
            });
            // The dagger glyph marks a camp where smite is used, mirroring the orange dot on the
            // minimap.
            if (elem.HasSmite)
                panel.Children.Add(new TextBlock { Text = "🗡", FontSize = 11, VerticalAlignment = VerticalAlignment.Center });
            PathListItemsPanel.Children.Add(panel);
        }

        // Non-camp elements (wards, invade, gank, spells)
        var actions = path.Elements.Where(e => e.Type != PathElementType.Camp && e.Type != PathElementType.Stroke).ToList();
        // Unlike the minimap, this list includes Spell elements; the separator is added only when
        // at least one such element exists.
        if (actions.Count > 0)
        {
            PathListItemsPanel.Children.Add(new Separator
            {
                Background = new SolidColorBrush(Color.FromArgb(80, 255, 255, 255)),
                Margin = new Thickness(0, 4, 0, 4)
            });
            foreach (var elem in actions)
            {
                var h = Loc.I.T.Strategy.Jungle.Placements;
                // A Spell label takes the part after its first colon, so "x:Flash" gives "✨
                // Flash"; a label without a colon falls back to the localized default text.
                var label = elem.Type switch
                {
                    PathElementType.Ward   => h.Ward,
                    PathElementType.Smite  => h.Smite,
                    PathElementType.Invade => h.Invade,
                    PathElementType.Gank   => h.Gank,
                    PathElementType.Spell  => "✨ " + (elem.Label.Split(':').ElementAtOrDefault(1) ?? Loc.I.T.Overlay.Hud.PathSpellFallback),
                    _ => $"• {elem.Type}"
                };
                PathListItemsPanel.Children.Add(new TextBlock
                {
                    Text = label,
                    Foreground = new SolidColorBrush(Colors.White),
                    FontSize = 11, Margin = new Thickness(0, 2, 0, 2)
                });
            }
        }
    }

    private void PathListMin_Click(object sender, RoutedEventArgs e)
    {
        // Minimizing hides only the items; the title and the button stay, and the button shows "+"
        // to expand again.
        _pathListMinimized = !_pathListMinimized;
        PathListMinBtn.Content = _pathListMinimized ? "+" : "−";
        PathListItemsPanel.Visibility = _pathListMinimized ? Visibility.Collapsed : Visibility.Visible;
    }

    // ══════════════════════════════════════════════════════════════════
    // Item build overlay
    // ══════════════════════════════════════════════════════════════════

    private void UpdateItemBuildOverlay()
    {
        // When the option is off, the panel is hidden and the render key is left untouched.
        if (!DisplayConfig.ShowItemBuild)
        {
            ItemBuildPanel.Visibility = Visibility.Collapsed;
            return;
        }

        var championName = LiveGameService.GetLocalPlayerChampion();
        var actives = ItemBuildService.GetActiveBuildsForChampion(championName);
        if (actives.Count == 0)
        {
            ItemBuildPanel.Visibility = Visibility.Collapsed;
            return;
        }

        // On a new champion the selection is cleared and the selector is closed, so the first
        // active build is shown.
        string champKey = LiveGameService.ChampionKey(championName);
        if (champKey != _itemBuildChampionKey)
        {
            _itemBuildChampionKey = champKey;
            _itemBuildSelectedId = null;
            _itemBuildSelectorOpen = false;
        }

        // When the stored id is null or no longer active, the first active build is used instead.
        var selected = actives.FirstOrDefault(b => b.Id == _itemBuildSelectedId) ?? actives[0];
        ItemBuildPanel.Visibility = Visibility.Visible;

        // Keep the header, expandable list, and selector open intact.
        // Re-render only when meaningful data changes (selection change or active list change).
        var renderKey = selected.Id + "|" + _itemBuildSelectorOpen + "|" +
                        string.Join(",", actives.Select(b => b.Id));
        // The key looks like "b2|False|b1,b2"; while it is unchanged, periodic refreshes leave the
        // panel as it is, which keeps any open selector and hover state intact.
        if (renderKey == _itemBuildRenderKey)
            return;
        _itemBuildRenderKey = renderKey;

        RenderItemBuild(selected, actives);
    }

    private void RenderItemBuild(ItemBuild selected, List<ItemBuild> actives)
    {
        // Selected always comes from actives, so the index is found and feeds the "2/3" counter on
        // the switch button.
        int selectedIndex = actives.FindIndex(b => b.Id == selected.Id);

        ItemBuildTitle.Text = string.Format(Loc.I.T.Overlay.Hud.ItemBuildTitle, selected.Name);
        // The switch button appears only when there is more than one build to choose from, and its
        // arrow points up while the selector is open.
        ItemBuildSwitchBtn.Visibility = actives.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        ItemBuildSwitchBtn.Content = $"{(_itemBuildSelectorOpen ? "▴" : "▾")} {selectedIndex + 1}/{actives.Count}";

        RenderItemBuildSelector(selected, actives);
        RenderItemBuildBlocks(selected);
    }

    private void RenderItemBuildSelector(ItemBuild selected, List<ItemBuild> actives)
    {
        ItemBuildSelectorPanel.Children.Clear();
        // Even with the open flag set, fewer than two builds keep the selector hidden and empty.
        if (!_itemBuildSelectorOpen || actives.Count < 2)
        {
            ItemBuildSelectorPanel.Visibility = Visibility.Collapsed;
            return;
        }

        ItemBuildSelectorPanel.Visibility = Visibility.Visible;
        for (int i = 0; i < actives.Count; i++)
        {
            var build = actives[i];
            bool active = build.Id == selected.Id;
            var btn = new Button
            {
                Content = $"{i + 1}. {build.Name}",
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Background = new SolidColorBrush(active ? Color.FromArgb(90, 76, 175, 80) : Color.FromArgb(40, 255, 255, 255)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromArgb(120, 85, 85, 85)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(6, 2, 6, 2),
                Margin = new Thickness(0, 0, 0, 2),
                FontSize = 11,
                Cursor = Cursors.Hand
            };
            // The handler captures the loop-local build, so each button selects its own entry; it
            // closes the selector and renders right away.
            btn.Click += (s, e) =>
            {
                _itemBuildSelectedId = build.Id;
                _itemBuildSelectorOpen = false;
                ForceItemBuildRerender();
            };
            ItemBuildSelectorPanel.Children.Add(btn);
        }
    }

    private void RenderItemBuildBlocks(ItemBuild build)
    {
        ItemBuildBlocksPanel.Children.Clear();
        foreach (var block in build.Blocks)
        {
            // An empty block is skipped entirely, title included.
            if (block.Items.Count == 0) continue;
            ItemBuildBlocksPanel.Children.Add(new TextBlock
            {
                Text = block.Title,
                Foreground = new SolidColorBrush(Color.FromRgb(170, 170, 170)),
                FontSize = 10,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 4, 0, 3)
            });
            foreach (var item in block.Items)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 1, 0, 1) };
                // A positive item Id takes its icon URL from DDragonItemService; otherwise the
                // item's own IconUrl is used, and a blank URL leaves a text-only row.
                var iconUrl = item.Id > 0 ? DDragonItemService.IconUrlFor(item.Id) : item.IconUrl;
                if (!string.IsNullOrWhiteSpace(iconUrl))
                {
                    var image = new Image
                    {
                        Width = 22,
                        Height = 22,
                        Margin = new Thickness(0, 0, 6, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    // When loading fails, the image keeps its 22 px slot without a picture, so the
                    // names stay aligned.
                    try { image.Source = LoadImageSource(iconUrl); } catch { }
                    row.Children.Add(image);
                }
                row.Children.Add(new TextBlock
                {
                    Text = item.Count > 1 ? $"{item.Name} ×{item.Count}" : item.Name,
                    Foreground = Brushes.White,
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    MaxWidth = 210
                });
                ItemBuildBlocksPanel.Children.Add(row);
            }
        }
    }

    private void ItemBuildSwitch_Click(object sender, RoutedEventArgs e)
    {
        _itemBuildSelectorOpen = !_itemBuildSelectorOpen;
        ForceItemBuildRerender();
        // Marking the click handled stops it from bubbling up to parent elements.
        e.Handled = true;
    }

    // A manual action must render right away, without waiting for the next refresh.
    private void ForceItemBuildRerender()
    {
        // Every real key contains "|", so an empty key never matches and the next update is forced
        // to render; UpdateLayout then applies the new sizes immediately.
        _itemBuildRenderKey = "";
        UpdateItemBuildOverlay();
        ItemBuildPanel.UpdateLayout();
    }

    // ══════════════════════════════════════════════════════════════════
    // Click-through hook
    // ══════════════════════════════════════════════════════════════════

    private void InstallClickThroughHook()
    {
        // The hook needs the native window handle; when FromHwnd returns null, no hook is added,
        // but the watcher is still started.
        _hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
        _hwndSource?.AddHook(OverlayHitTestHook);
        StartClickThroughWatcher();
    }
}
