/*
 * Provides an editor for planning jungle routes on a square minimap. Users click camp buttons to
 * number camps in visiting order, place markers and champion spell icons, draw freehand strokes,
 * and save, load, import, export or publish paths through JunglePathService. Every position lives
 * in _currentPath as a fraction of the map size (0..1) and is turned into canvas pixels with
 * _mapWidth and _mapHeight, which UpdateMapSize sets. RedrawAll rebuilds DrawingCanvas from
 * _currentPath after each change. _campOrderCounter holds the next camp number and _undoStack the
 * objects added since the last load, new path or clear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class JunglePathTab : UserControl, IVolatileEdit
    {
        /// <summary>
        /// Compares JSON snapshots by content, so an edit that is later reverted to its earlier
        /// value reports no unsaved work again.
        /// </summary>
        public bool HasUnsavedWork => EditorState() != _savedState;
        // Contenu du chemin à la dernière sauvegarde ou au dernier chargement.
        private string _savedState = "";
        /// <summary>
        /// Only these five properties go into the snapshot, so changes to any other JunglePath
        /// member do not count as unsaved work; element and stroke details such as Order or
        /// HasSmite do count, because the lists are serialized whole.
        /// </summary>
        private string EditorState() => System.Text.Json.JsonSerializer.Serialize(new { _currentPath.Name, _currentPath.Champion, _currentPath.Side, _currentPath.Elements, _currentPath.Strokes });
        /// <summary>
        /// The path being edited; LoadPath assigns the object it is given directly rather than
        /// building a new one here.
        /// </summary>
        private JunglePath _currentPath = new();
        /// <summary>
        /// Set on mouse down with the Draw or Eraser tool and cleared on mouse up; Canvas_MouseMove
        /// does nothing while it is false.
        /// </summary>
        private bool _isDrawing;
        /// <summary>
        /// Live polyline in canvas pixels, shown while dragging; paired with _currentPathStroke,
        /// and both are non-null only during a Draw drag.
        /// </summary>
        private Polyline? _currentStroke;
        /// <summary>
        /// The stroke that will be saved, holding the same points normalized to 0..1 so it survives
        /// map resizing.
        /// </summary>
        private PathStroke? _currentPathStroke;
        /// <summary>
        /// Compared as a string against "Draw" and "Eraser"; any other value, including "Select",
        /// only allows element placement.
        /// </summary>
        private string _currentTool = "Select";
        /// <summary>
        /// Stored as "#RRGGBB" and parsed with ColorConverter each time a brush is built.
        /// </summary>
        private string _currentColor = "#FF0000";
        /// <summary>
        /// Must match a PathElementType member name exactly, because Canvas_MouseDown parses it
        /// with Enum.Parse; null means no placement is pending.
        /// </summary>
        private string? _pendingElementType;
        /// <summary>
        /// Pixel side of the square map; UpdateMapSize always sets width and height to the same
        /// value, and both stay zero until it first runs.
        /// </summary>
        private double _mapWidth;
        private double _mapHeight;
        /// <summary>
        /// Next number given to a camp; after LoadPath or a right-click removal it equals the count
        /// of numbered elements plus one.
        /// </summary>
        private int _campOrderCounter = 1;
        /// <summary>
        /// Holds PathElement and PathStroke objects with the newest last; Undo_Click removes the
        /// popped object from the path by reference.
        /// </summary>
        private List<object> _undoStack = new();

        // Camp positions and colors from CampPositionService (single source of truth)
        private static Dictionary<string, (double x, double y, string color)> _campPositions => Services.CampPositionService.EditorPositions;

        /// <summary>
        /// Loads stored paths and the map, then takes the baseline snapshot last so a freshly
        /// opened tab reports no unsaved work.
        /// </summary>
        public JunglePathTab()
        {
            InitializeComponent();
            // Must run before RefreshPathList, which reads JunglePathService.Paths.
            Services.JunglePathService.EnsureLoaded();
            RefreshPathList();
            // BeginInvoke queues the rebuild on this control's dispatcher thread whichever thread
            // raises PathsChanged.
            Services.JunglePathService.PathsChanged += () => Dispatcher.BeginInvoke(new Action(RefreshPathList));

            // Hooked before LoadMapImage so a map file that fails to decode shows the error text.
            MapImage.ImageFailed += (s, e) => ShowMapError();
            LoadMapImage();
            BuildCampsPanel();
            RedrawAll();
            LoadChampionList();
            // Taken after every setup step, so nothing done during construction counts as an edit.
            _savedState = EditorState();

            // À chaque affichage : un chemin enregistré depuis le Workshop apparaît.
            Loaded += (s, e) => { UpdateMapSize(); BuildCampsPanel(); RedrawAll(); RefreshPathList(); };
            // Recomputes the square size and re-projects every normalized coordinate so drawings
            // stay aligned with the map image.
            MapCanvas.SizeChanged += (s, e) => { UpdateMapSize(); RedrawAll(); };
        }

        /// <summary>
        /// Per-user roaming application data folder shared by the user map and the download cache.
        /// </summary>
        private static string AppDataDir => System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Logiciel-Assistant-LOL");
        /// <summary>
        /// A minimap the user places here takes priority over the cached download.
        /// </summary>
        private static string UserMapPath => System.IO.Path.Combine(AppDataDir, "Minimap.png");
        /// <summary>
        /// Cache file written by DownloadMapAsync and read on later starts so the image is
        /// downloaded only when the file is absent.
        /// </summary>
        internal static string CachedMapPath => System.IO.Path.Combine(AppDataDir, "map11_16.20.1.png");

        /// <summary>
        /// Tries the user map, then the cache, and only then starts a download; an exception while
        /// checking or loading a file shows the error text.
        /// </summary>
        private void LoadMapImage()
        {
            try
            {
                if (File.Exists(UserMapPath))
                {
                    SetMapFromFile(UserMapPath);
                    return;
                }
                if (File.Exists(CachedMapPath))
                {
                    SetMapFromFile(CachedMapPath);
                    return;
                }
                // The task is discarded; DownloadMapAsync catches its own exceptions and reports
                // them through ShowMapError.
                _ = DownloadMapAsync();
            }
            catch (Exception)
            {
                ShowMapError();
            }
        }

        private void SetMapFromFile(string path)
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(path, UriKind.Absolute);
            // OnLoad decodes the whole file during EndInit, so the bitmap keeps no open stream on
            // the file afterwards.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.EndInit();
            MapImage.Source = bmp;
            // Clears error text left by an earlier failed attempt.
            HideMapError();
        }

        private async System.Threading.Tasks.Task DownloadMapAsync()
        {
            try
            {
                using var http = new System.Net.Http.HttpClient();
                // Reads the whole image into memory before anything is written, so a failed
                // request leaves no partial cache file.
                var bytes = await http.GetByteArrayAsync("https://ddragon.leagueoflegends.com/cdn/16.20.1/img/map/map11.png");
                // Does nothing when the folder already exists.
                Directory.CreateDirectory(AppDataDir);
                await File.WriteAllBytesAsync(CachedMapPath, bytes);
                // Runs on the UI thread after the file is fully written: set the image, size the
                // map, then redraw at the new scale.
                await Dispatcher.InvokeAsync(() => { SetMapFromFile(CachedMapPath); UpdateMapSize(); RedrawAll(); });
            }
            catch (Exception ex)
            {
                _ = ex;
                // Any network or disk failure ends here with the error text shown; this method
                // does not retry.
                await Dispatcher.InvokeAsync(ShowMapError);
            }
        }

        private void ShowMapError()
        {
            // Skips the change when the named element does not exist.
            if (MapErrorText != null) MapErrorText.Visibility = Visibility.Visible;
        }
        private void HideMapError()
        {
            if (MapErrorText != null) MapErrorText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reads the Tag of the selected side item, falling back to "Blue" when SideBox is null,
        /// nothing is selected or the tag is missing.
        /// </summary>
        private string CurrentSide()
        {
            var item = SideBox?.SelectedItem as ComboBoxItem;
            return item?.Tag?.ToString() ?? "Blue";
        }

        /// <summary>
        /// Any value other than "Red" is labelled as Blue.
        /// </summary>
        private static string SideLabel(string side)
            => side == "Red" ? Loc.I.T.Strategy.Jungle.SideRed : Loc.I.T.Strategy.Jungle.SideBlue;

        /// <summary>
        /// Lists the chosen side's camps first and the enemy side's camps second, each under a
        /// coloured header; all buttons come from _campPositions.
        /// </summary>
        private void BuildCampsPanel()
        {
            // Returns early, leaving the panel untouched, when either named element is not
            // available.
            if (CampsPanel == null || SideBox == null) return;
            CampsPanel.Children.Clear();

            var side = CurrentSide();
            // Own jungle
            CampsPanel.Children.Add(new TextBlock
            {
                Text = string.Format(Loc.I.T.Strategy.Jungle.CampsSideHeader, SideLabel(side)),
                Foreground = new SolidColorBrush(side == "Blue" ? Color.FromRgb(100, 150, 255) : Color.FromRgb(255, 100, 100)),
                FontSize = 10, FontWeight = FontWeights.Bold, Margin = new Thickness(8, 4, 8, 2)
            });
            // Keys are chosen by suffix, so with side "Blue" only keys ending in "_Blue" appear in
            // this group.
            foreach (var camp in _campPositions.Keys.Where(k => k.EndsWith("_" + side)))
                CampsPanel.Children.Add(BuildCampButton(camp, side));

            // Enemy jungle
            var enemySide = side == "Blue" ? "Red" : "Blue";
            CampsPanel.Children.Add(new TextBlock
            {
                Text = string.Format(Loc.I.T.Strategy.Jungle.CampsSideHeader, SideLabel(enemySide)),
                Foreground = new SolidColorBrush(enemySide == "Blue" ? Color.FromRgb(100, 150, 255) : Color.FromRgb(255, 100, 100)),
                FontSize = 10, FontWeight = FontWeights.Bold, Margin = new Thickness(8, 8, 8, 2)
            });
            foreach (var camp in _campPositions.Keys.Where(k => k.EndsWith("_" + enemySide)))
                CampsPanel.Children.Add(BuildCampButton(camp, enemySide));
        }

        /// <summary>
        /// Strips "_Blue" and "_Red" and maps the rest to a localized name; an unknown key falls
        /// back to the stripped text, so "Foo_Red" gives "Foo".
        /// </summary>
        public static string CampLabel(string campKey)
        {
            var labels = Loc.I.T.Strategy.Jungle.Camps;
            var baseName = campKey.Replace("_Blue", "").Replace("_Red", "");
            return baseName switch
            {
                "BlueBuff" => labels.BlueBuff,
                "Gromp" => labels.Gromp,
                "Wolves" => labels.Wolves,
                "Raptors" => labels.Raptors,
                "RedBuff" => labels.RedBuff,
                "Krugs" => labels.Krugs,
                "Scuttler" => labels.Scuttler,
                _ => baseName
            };
        }

        /// <summary>
        /// Colour comes from _campPositions, so the key must exist there; callers only pass keys
        /// taken from that dictionary. The Tag keeps the key for CampButton_Click.
        /// </summary>
        private Button BuildCampButton(string camp, string side)
        {
            var label = CampLabel(camp);
            var color = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_campPositions[camp].color));
            var btn = new Button
            {
                Content = label,
                Tag = camp,
                Background = new SolidColorBrush(Color.FromRgb(17, 17, 17)),
                Foreground = color,
                BorderBrush = color,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(8, 2, 8, 2),
                Padding = new Thickness(6, 3, 6, 3),
                FontSize = 10,
                Style = (Style)FindResource("JungleBtn")
            };
            btn.Click += CampButton_Click;
            return btn;
        }

        /// <summary>
        /// Each click on a camp button does one of three things. A camp not yet on the path is
        /// added with the next number. An existing camp without a number (Order &lt; 0) gets the
        /// next number. Otherwise, the click toggles its Smite flag. Example: with the counter at
        /// 3, the first click on a camp adds it as 3 and moves the counter to 4; the next click
        /// sets HasSmite, and the one after clears it.
        /// </summary>
        private void CampButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn) return;
            string campKey = btn.Tag?.ToString() ?? "";
            // Ignores keys not in _campPositions.
            if (!_campPositions.TryGetValue(campKey, out var pos)) return;
            // Matches by label and Camp type, so each camp key maps to the first such element on
            // the path.
            var el = _currentPath.Elements.FirstOrDefault(el => el.Label == campKey && el.Type == PathElementType.Camp);
            if (el != null && el.Order < 0) el.Order = _campOrderCounter++;
            else if (el != null) el.HasSmite = !el.HasSmite;
            else
            {
                // Placed at the camp's fixed normalized position; only newly added camps go on the
                // undo stack.
                var newEl = new PathElement { Type = PathElementType.Camp, Label = campKey, X = pos.x, Y = pos.y, Order = _campOrderCounter++, HasSmite = false };
                _currentPath.Elements.Add(newEl);
                _undoStack.Add(newEl);
            }
            RedrawAll();
        }

        /// <summary>
        /// The Draw tool wins over a pending placement, which wins over the Eraser; with Select and
        /// nothing pending, a click does nothing.
        /// </summary>
        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(MapCanvas);

            if (_currentTool == "Draw")
            {
                _isDrawing = true;
                _currentStroke = new Polyline
                {
                    Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_currentColor)),
                    StrokeThickness = ThicknessSlider.Value,
                    StrokeLineJoin = PenLineJoin.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round
                };
                // Colour and thickness are fixed at press time; later slider or colour changes
                // affect only new strokes.
                _currentPathStroke = new PathStroke { Color = _currentColor, Thickness = ThicknessSlider.Value };
                _currentPathStroke.Points.Add(ToNormalized(pos));
                _currentStroke.Points.Add(pos);
                DrawingCanvas.Children.Add(_currentStroke);
                // Capturing the mouse keeps move and up events coming when the cursor leaves the
                // canvas; ToNormalized clamps such points to the map edge.
                MapCanvas.CaptureMouse();
            }
            else if (_pendingElementType != null)
            {
                // Normalizes by dividing by the map size. The label is the spell tag for spells,
                // such as "Spell:Q:<url>", and the type name otherwise, such as "Ward". Order -1
                // keeps the marker out of camp numbering.
                var el = new PathElement { Type = Enum.Parse<PathElementType>(_pendingElementType), Label = _pendingSpellData ?? _pendingElementType, X = pos.X / _mapWidth, Y = pos.Y / _mapHeight, Order = -1 };
                _currentPath.Elements.Add(el);
                _undoStack.Add(el);
                // Each placement button allows only one placement; the cursor returns to the
                // arrow.
                _pendingElementType = null;
                _pendingSpellData = null;
                MapCanvas.Cursor = Cursors.Arrow;
                RedrawAll();
            }
            else if (_currentTool == "Eraser")
            {
                // An eraser drag creates no stroke; it only sets up removal in Canvas_MouseMove.
                _isDrawing = true;
                MapCanvas.CaptureMouse();
            }
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDrawing) return;
            var pos = e.GetPosition(MapCanvas);

            if (_currentTool == "Eraser")
            {
                // Simple eraser: remove strokes near cursor
                PathStroke? closest = null;
                // Hit radius in pixels; only the single nearest stroke within it is removed per
                // move event, so a longer drag erases several strokes one by one.
                double minDist = 15;
                foreach (var stroke in _currentPath.Strokes)
                {
                    // Tests each segment between consecutive points; a one-point stroke has no
                    // segments and cannot be hit.
                    for (int i = 0; i < stroke.Points.Count - 1; i++)
                    {
                        // Stored points are scaled to pixels so the distance is measured in the
                        // same units as the cursor.
                        var d = DistanceToSegment(pos, ToCanvas(stroke.Points[i]), ToCanvas(stroke.Points[i + 1]));
                        if (d < minDist) { minDist = d; closest = stroke; }
                    }
                }
                if (closest != null)
                {
                    // Erased strokes are not pushed onto _undoStack, so Undo cannot restore them.
                    _currentPath.Strokes.Remove(closest);
                    RedrawAll();
                }
            }
            else if (_currentStroke != null && _currentPathStroke != null)
            {
                // Extends the live polyline directly instead of calling RedrawAll on every move.
                _currentStroke.Points.Add(pos);
                _currentPathStroke.Points.Add(ToNormalized(pos));
            }
        }

        /// <summary>
        /// Ends a drag; a stroke is kept only when it has at least two points.
        /// </summary>
        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDrawing) return;
            _isDrawing = false;
            MapCanvas.ReleaseMouseCapture();

            if (_currentTool == "Eraser")
            {
                // Eraser doesn't add strokes - stroke already removed in MouseMove
                return;
            }

            if (_currentPathStroke == null) return;
            // A click without movement gives one point; that stroke is dropped and its polyline is
            // removed from the canvas instead of being saved.
            if (_currentPathStroke.Points.Count > 1)
            {
                _currentPath.Strokes.Add(_currentPathStroke);
                _undoStack.Add(_currentPathStroke);
            }
            else if (_currentStroke != null)
            {
                DrawingCanvas.Children.Remove(_currentStroke);
            }
            // Cleared so a later move cannot extend a finished stroke.
            _currentStroke = null;
            _currentPathStroke = null;
        }

        /// <summary>
        /// Removes the nearest element of any type whose centre is within 30 pixels, then renumbers
        /// the remaining numbered elements to close the gap.
        /// </summary>
        private void Canvas_RightClick(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(MapCanvas);
            // Hit-test: find nearest element within 30px and remove it
            PathElement? hit = null;
            double minDist = 30;
            foreach (var el in _currentPath.Elements)
            {
                var ex = el.X * _mapWidth;
                var ey = el.Y * _mapHeight;
                var dist = Math.Sqrt(Math.Pow(pos.X - ex, 2) + Math.Pow(pos.Y - ey, 2));
                if (dist < minDist) { minDist = dist; hit = el; }
            }
            if (hit != null)
            {
                _currentPath.Elements.Remove(hit);
                // Renumber remaining camps
                int order = 1;
                // Only elements with Order >= 0 are renumbered in their current order. Example:
                // camps 1, 2, 3 with 2 removed become 1, 2.
                foreach (var el in _currentPath.Elements.Where(e => e.Order >= 0).OrderBy(e => e.Order))
                    el.Order = order++;
                // With two numbered camps left, the next camp number becomes 3.
                _campOrderCounter = _currentPath.Elements.Where(e => e.Order >= 0).Count() + 1;
                RedrawAll();
            }
        }

        /// <summary>
        /// Clears and rebuilds the whole drawing; strokes are added before elements so markers sit
        /// on top of lines.
        /// </summary>
        private void RedrawAll()
        {
            // Returns early when the canvas does not exist, leaving nothing drawn.
            if (DrawingCanvas == null) return;
            DrawingCanvas.Children.Clear();

            foreach (var stroke in _currentPath.Strokes)
            {
                // Skips strokes with fewer than two points, which cannot form a line.
                if (stroke.Points.Count < 2) continue;
                var line = new Polyline
                {
                    Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(stroke.Color)),
                    StrokeThickness = stroke.Thickness,
                    StrokeLineJoin = PenLineJoin.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round
                };
                foreach (var p in stroke.Points)
                    line.Points.Add(ToCanvas(p));
                DrawingCanvas.Children.Add(line);
            }

            // Elements are drawn in list order, so later ones cover earlier ones where they
            // overlap.
            foreach (var el in _currentPath.Elements)
            {
                var x = el.X * _mapWidth;
                var y = el.Y * _mapHeight;
                // Element types without a case here are stored but not drawn.
                switch (el.Type)
                {
                    case PathElementType.Camp:
                        DrawCamp(el, x, y);
                        break;
                    case PathElementType.Smite:
                        DrawIcon(x, y, "🗡", "#FF6B35");
                        break;
                    case PathElementType.Ward:
                        DrawIcon(x, y, "👁", "#4CAF50");
                        break;
                    case PathElementType.Invade:
                        DrawIcon(x, y, "⚔", "#E53935");
                        break;
                    case PathElementType.Gank:
                        DrawIcon(x, y, "🏃", "#9C27B0");
                        break;
                    case PathElementType.Spell:
                        DrawSpellIcon(el, x, y);
                        break;
                }
            }
        }


        /// <summary>
        /// Draws a 32-pixel circle centred on the point in the camp's colour, or white for an
        /// unknown key. It adds the order number when Order &gt;= 0, a white ring and badge when
        /// Smite is set, and the localized name underneath.
        /// </summary>
        private void DrawCamp(PathElement el, double x, double y)
        {
            var key = el.Label;
            var colorStr = _campPositions.TryGetValue(key, out var cp) ? cp.color : "#FFFFFF";

            var ellipse = new Ellipse
            {
                Width = 32, Height = 32,
                Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorStr)),
                Stroke = el.HasSmite ? new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Transparent),
                StrokeThickness = el.HasSmite ? 2 : 0,
                Opacity = 0.9
            };
            // Offsetting by half the 32-pixel size centres the circle on the point.
            Canvas.SetLeft(ellipse, x - 16);
            Canvas.SetTop(ellipse, y - 16);
            DrawingCanvas.Children.Add(ellipse);

            // Order number
            if (el.Order >= 0)
            {
                var numText = new TextBlock
                {
                    Text = el.Order.ToString(),
                    Foreground = Brushes.White,
                    FontSize = 13, FontWeight = FontWeights.Bold,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Width = 32,
                    TextAlignment = TextAlignment.Center
                };
                Canvas.SetLeft(numText, x - 16);
                // Offset upward by about half the 13-point text height so the number sits roughly
                // in the circle's middle.
                Canvas.SetTop(numText, y - 10);
                DrawingCanvas.Children.Add(numText);
            }

            // Smite badge
            if (el.HasSmite)
            {
                var smiteIcon = new TextBlock { Text = "🗡", FontSize = 10 };
                // Puts the Smite badge just past the circle's top-right edge.
                Canvas.SetLeft(smiteIcon, x + 10);
                Canvas.SetTop(smiteIcon, y - 24);
                DrawingCanvas.Children.Add(smiteIcon);
            }

            // Label
            var label = new TextBlock
            {
                Text = CampLabel(el.Label),
                Foreground = Brushes.White,
                FontSize = 9,
                Background = new SolidColorBrush(Color.FromArgb(140, 0, 0, 0))
            };
            Canvas.SetLeft(label, x - 16);
            // Seventeen pixels below the centre clears the circle's 16-pixel radius.
            Canvas.SetTop(label, y + 17);
            DrawingCanvas.Children.Add(label);
        }

        /// <summary>
        /// A corner radius of half the 28-pixel size turns the Border into a circle centred on the
        /// point.
        /// </summary>
        private void DrawIcon(double x, double y, string emoji, string color)
        {
            var circle = new Border
            {
                Width = 28, Height = 28,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color)),
                CornerRadius = new CornerRadius(14),
                Child = new TextBlock { Text = emoji, FontSize = 14, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center }
            };
            Canvas.SetLeft(circle, x - 14);
            Canvas.SetTop(circle, y - 14);
            DrawingCanvas.Children.Add(circle);
        }

        /// <summary>
        /// Draws a white line with a triangular head at (x2, y2). The two base corners sit 10
        /// pixels back from the tip at ±30° from the line's direction. Example: for a line pointing
        /// right (angle 0), the corners are about (x2 − 8.66, y2 + 5) and (x2 − 8.66, y2 − 5).
        /// </summary>
        private void DrawArrow(double x1, double y1, double x2, double y2)
        {
            var line = new Line
            {
                X1 = x1, Y1 = y1, X2 = x2, Y2 = y2,
                Stroke = new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)),
                StrokeThickness = 2
            };
            DrawingCanvas.Children.Add(line);

            // Arrowhead
            var angle = Math.Atan2(y2 - y1, x2 - x1);
            var arrowLen = 10.0;
            var arrowAngle = Math.PI / 6;
            var p1 = new Point(x2 - arrowLen * Math.Cos(angle - arrowAngle), y2 - arrowLen * Math.Sin(angle - arrowAngle));
            var p2 = new Point(x2 - arrowLen * Math.Cos(angle + arrowAngle), y2 - arrowLen * Math.Sin(angle + arrowAngle));

            var arrow = new Polygon
            {
                Fill = new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)),
                Points = new PointCollection { new Point(x2, y2), p1, p2 }
            };
            DrawingCanvas.Children.Add(arrow);
        }

        private void Tool_Changed(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag becomes the tool name, with "Select" when it has none.
            if (sender is RadioButton rb)
                _currentTool = rb.Tag?.ToString() ?? "Select";
        }

        private void ColorPreview_Click(object sender, MouseButtonEventArgs e)
        {
            // Marks the routed mouse event handled so no further handlers process it.
            e.Handled = true;
            var dialog = new System.Windows.Forms.ColorDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var c = dialog.Color;
                // Alpha is dropped; R=255, G=128, B=0 becomes "#FF8000".
                _currentColor = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
                ColorPreview.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_currentColor));
            }
        }

        private void PlaceElement_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                // The button Tag names the PathElementType to place on the next map click.
                _pendingElementType = btn.Tag?.ToString();
                MapCanvas.Cursor = Cursors.Cross;
                // Switches to Select, because an active Draw tool would take the next click for
                // drawing instead.
                ToolSelect.IsChecked = true;
                _currentTool = "Select";
            }
        }
        /// <summary>
        /// Clears every camp's number but keeps the camps on the map; later camp clicks number them
        /// again from 1.
        /// </summary>
        private void ResetOrder_Click(object sender, RoutedEventArgs e)
        {
            foreach (var el in _currentPath.Elements.Where(el => el.Type == PathElementType.Camp))
                el.Order = -1;
            _campOrderCounter = 1;
            RedrawAll();
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            if (_undoStack.Count == 0) return;
            var last = _undoStack[^1]; _undoStack.RemoveAt(_undoStack.Count - 1);
            // Removing a numbered element lowers the counter by one; the remaining numbers are
            // left as they are.
            if (last is PathElement el) { _currentPath.Elements.Remove(el); if (el.Order >= 0) _campOrderCounter--; }
            else if (last is PathStroke ps) _currentPath.Strokes.Remove(ps);
            RedrawAll();
        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            // Anything but Yes leaves the path untouched.
            if (MessageBox.Show(Loc.I.T.Strategy.Jungle.ConfirmClearAll, Loc.I.T.Common.ConfirmTitle, MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            // The undo stack is cleared as well, because the objects it refers to are gone from
            // the path.
            _currentPath.Elements.Clear(); _currentPath.Strokes.Clear(); _campOrderCounter = 1; _undoStack.Clear();
            RedrawAll();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // A name is required before saving; nothing is stored without one.
            if (string.IsNullOrWhiteSpace(_currentPath.Name))
            {
                MessageBox.Show(Loc.I.T.Strategy.Jungle.NeedName);
                return;
            }
            JunglePathService.Update(_currentPath);
            // The new baseline makes HasUnsavedWork false until the next edit.
            _savedState = EditorState();
            RefreshPathList();
            MessageBox.Show(Loc.I.T.Strategy.Jungle.Saved);
        }

        private void NewPath_Click(object sender, RoutedEventArgs e)
        {
            // Starts from a new JunglePath on the Blue side with numbering and undo history reset.
            _currentPath = new JunglePath { Side = "Blue" };
            _campOrderCounter = 1; _undoStack.Clear();
            // Setting these controls can fire their change handlers, which write back into the new
            // path.
            PathNameBox.Text = ""; ChampionBox.Text = ""; SideBox.SelectedIndex = 0;
            // Taken after the controls are reset, so values written back by their handlers are
            // part of the baseline.
            _savedState = EditorState();
            RedrawAll();
        }

        private void DeletePath_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the entry selected in the list, which may differ from the path in the
            // editor, then opens an empty path.
            var item = PathListBox.SelectedItem as ListBoxItem;
            if (item?.Tag is not Guid id) return;
            JunglePathService.Remove(id);
            RefreshPathList();
            NewPath_Click(sender, e);
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // Suggests the path name as the file name, with an empty name giving just ".json".
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "JSON|*.json", FileName = _currentPath.Name + ".json" };
            if (dlg.ShowDialog() != true) return;
            System.IO.File.WriteAllText(dlg.FileName, JunglePathService.Export(_currentPath));
            MessageBox.Show(Loc.I.T.Strategy.Jungle.Exported);
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "JSON|*.json" };
            if (dlg.ShowDialog() != true) return;
            // Import returns null for content it cannot use, reported here as an invalid file.
            var imported = JunglePathService.Import(System.IO.File.ReadAllText(dlg.FileName));
            if (imported == null) { MessageBox.Show(Loc.I.T.Strategy.Jungle.InvalidFile); return; }
            // The imported path is stored first and then opened in the editor.
            JunglePathService.Add(imported);
            RefreshPathList();
            LoadPath(imported);
        }

        private void PathListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selections cleared by RefreshPathList and items whose Tag is not a Guid.
            if (PathListBox.SelectedItem is not ListBoxItem item) return;
            if (item.Tag is not Guid id) return;
            var path = JunglePathService.Paths.FirstOrDefault(p => p.Id == id);
            if (path != null) LoadPath(path);
        }

        /// <summary>
        /// Opens a path in the editor. It fills the controls, derives the next camp number (three
        /// numbered camps give 4), clears undo history and takes the baseline after the controls
        /// are set, so values their handlers write back do not count as edits.
        /// </summary>
        private void LoadPath(JunglePath path)
        {
            _currentPath = path;
            PathNameBox.Text = path.Name;
            ChampionBox.Text = path.Champion;
            SideBox.SelectedIndex = path.Side == "Red" ? 1 : 0;
            _campOrderCounter = path.Elements.Where(e => e.Order >= 0).Count() + 1;
            _undoStack.Clear();
            _savedState = EditorState();
            BuildCampsPanel();
            RedrawAll();
        }

        /// <summary>
        /// Rebuilds the list from the service; the active path is marked with a star and gold text.
        /// </summary>
        private void RefreshPathList()
        {
            PathListBox.Items.Clear();
            foreach (var p in JunglePathService.Paths)
            {
                var item = new ListBoxItem
                {
                    Content = (p.IsActive ? "⭐ " : "") + string.Format(Loc.I.T.Strategy.Jungle.PathEntry, p.Name, p.Champion, SideLabel(p.Side)),
                    Tag = p.Id,
                    Foreground = new SolidColorBrush(p.IsActive ? Colors.Gold : Colors.White),
                    Background = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255))
                };
                PathListBox.Items.Add(item);
            }
        }

        private void PathNameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Copied on every keystroke, so the name is always current when saving.
            _currentPath.Name = PathNameBox.Text;
        }

        /// <summary>
        /// Prefers the selected list entry and falls back to typed text; either way the spell panel
        /// loads in the background without being awaited.
        /// </summary>
        private void ChampionBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ChampionBox.SelectedItem is string champ)
            {
                _currentPath.Champion = champ;
                _ = LoadChampionSpells(champ);
            }
            else if (!string.IsNullOrEmpty(ChampionBox.Text))
            {
                _currentPath.Champion = ChampionBox.Text;
                _ = LoadChampionSpells(ChampionBox.Text);
            }
        }

        private void SideBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilds the camp panel so the chosen side is listed first; placed camps keep their
            // positions.
            _currentPath.Side = CurrentSide();
            BuildCampsPanel();
            RedrawAll();
        }

        private void LoadChampionList()
        {
            var champs = new List<string> {
                "Amumu","Bel'Veth","Brand","Diana","Ekko","Elise","Evelynn","Fiddlesticks",
                "Gragas","Graves","Hecarim","Ivern","Jarvan IV","Jax","Karthus","Kayn","Kha'Zix",
                "Kindred","Lee Sin","Lillia","Master Yi","Maokai","Morgana","Nidalee","Nocturne",
                "Nunu & Willump","Pantheon","Poppy","Rammus","Rek'Sai","Rengar","Sejuani","Shaco",
                "Shyvana","Skarner","Sylas","Taliyah","Trundle","Udyr","Vi","Viego","Volibear",
                "Warwick","Wukong","Xin Zhao","Zac","Zed","Zyra"
            };
            // Sorted with the default string comparer before being added to the box.
            champs.Sort();
            foreach (var c in champs) ChampionBox.Items.Add(c);
        }

        /// <summary>
        /// Projects p onto segment ab and clamps the projection to its ends. Example: a=(0,0),
        /// b=(10,0), p=(5,3) gives t=0.5 and distance 3; p=(15,4) gives t clamped to 1 and distance
        /// √41 ≈ 6.4.
        /// </summary>
        private double DistanceToSegment(Point p, Point a, Point b)
        {
            var l2 = (b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y);
            // A zero-length segment is a single point, so the plain distance to a avoids dividing
            // by zero.
            if (l2 == 0) return Math.Sqrt(Math.Pow(p.X - a.X, 2) + Math.Pow(p.Y - a.Y, 2));
            var t = Math.Max(0, Math.Min(1, ((p.X - a.X) * (b.X - a.X) + (p.Y - a.Y) * (b.Y - a.Y)) / l2));
            var proj = new Point(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y));
            return Math.Sqrt(Math.Pow(p.X - proj.X, 2) + Math.Pow(p.Y - proj.Y, 2));
        }

        /// <summary>
        /// Divides by the map size and clamps to 0..1; on a 320-pixel map x=160 becomes 0.5, and a
        /// zero size gives 0.
        /// </summary>
        private Point ToNormalized(Point p) => new Point(
            _mapWidth > 0 ? Math.Clamp(p.X / _mapWidth, 0, 1) : 0,
            _mapHeight > 0 ? Math.Clamp(p.Y / _mapHeight, 0, 1) : 0);

        /// <summary>
        /// Scales normalized values back to pixels without clamping.
        /// </summary>
        private Point ToCanvas(Point p) => new Point(p.X * _mapWidth, p.Y * _mapHeight);

        private void UpdateMapSize()
        {
            // The map stays square at the smaller canvas side; a 500×400 canvas gives 400, and
            // before layout (size 0) 320 is used.
            var size = Math.Min(MapCanvas.ActualWidth, MapCanvas.ActualHeight);
            if (size <= 0) size = 320;
            _mapWidth = size;
            _mapHeight = size;
            MapImage.Width = size;
            MapImage.Height = size;
        }

        // Champion spells: champName → spell key letters (fetched from DDragon)
        private Dictionary<string, string[]> _championSpells = new();

        /// <summary>
        /// Fetches the version list and takes its first entry, then loads that version's data for
        /// the champion. It collects the passive image name first and then each spell's image,
        /// caches them and builds the panel on the UI thread. Any exception is swallowed, leaving
        /// the previous panel in place.
        /// </summary>
        private async System.Threading.Tasks.Task LoadChampionSpells(string championName)
        {
            if (string.IsNullOrEmpty(championName)) return;
            try
            {
                // The normalized name is used both in the request and as the property name under
                // "data".
                var champKey = Services.LiveGameService.NormalizeChampionName(championName);
                using var http = new System.Net.Http.HttpClient();
                // Get latest version
                var versions = await http.GetStringAsync("https://ddragon.leagueoflegends.com/api/versions.json");
                var version = System.Text.Json.JsonDocument.Parse(versions).RootElement[0].GetString() ?? "14.1.1";
                var url = $"https://ddragon.leagueoflegends.com/cdn/{version}/data/en_US/champion/{champKey}.json";
                var data = await http.GetStringAsync(url);
                var root = System.Text.Json.JsonDocument.Parse(data).RootElement;
                var champData = root.GetProperty("data").GetProperty(champKey);

                var spellIds = new List<string>();
                var passive = champData.GetProperty("passive");
                var passivePath = passive.GetProperty("image").GetProperty("full").GetString() ?? "";
                // The "passive:" prefix lets BuildSpellsPanel take the image from the passive
                // folder and not the spell folder.
                spellIds.Add("passive:" + passivePath);

                foreach (var spell in champData.GetProperty("spells").EnumerateArray())
                {
                    var img = spell.GetProperty("image").GetProperty("full").GetString() ?? "";
                    spellIds.Add(img);
                }
                _championSpells[championName] = spellIds.ToArray();
                // Passes the same version so icon addresses match the data just read.
                await Dispatcher.InvokeAsync(() => BuildSpellsPanel(championName, version, spellIds));
            }
            catch (Exception)
            {
            }
        }

        // --- Spell placement panel ---
        private StackPanel? _spellsPanel;
        /// <summary>
        /// Tag of the spell row chosen for placement; Canvas_MouseDown uses it as the element label
        /// and then clears it.
        /// </summary>
        private string? _pendingSpellData;

        /// <summary>
        /// Replaces any earlier spell panel with one row per entry: icon plus key letter. Clicking
        /// a row arms a spell placement. The panel is inserted right after CampsPanel.
        /// </summary>
        private void BuildSpellsPanel(string championName, string version, List<string> spellIds)
        {
            // Remove old spells panel if exists
            if (_spellsPanel != null)
            {
                (_spellsPanel.Parent as StackPanel)?.Children.Remove(_spellsPanel);
            }

            _spellsPanel = new StackPanel { Margin = new Thickness(0, 0, 0, 0) };
            var header = new TextBlock
            {
                Text = Loc.I.T.Strategy.Jungle.SpellsTitle,
                Foreground = new SolidColorBrush(Color.FromRgb(124, 131, 253)),
                FontSize = 11, FontWeight = FontWeights.Bold, Margin = new Thickness(10, 8, 10, 4)
            };
            _spellsPanel.Children.Add(header);

            var spellKeys = new[] { "P", "Q", "W", "E", "R" };
            // Entry order matches the keys: the passive first, then the spells; at most five rows,
            // which also keeps the index inside spellKeys.
            for (int i = 0; i < spellIds.Count && i < 5; i++)
            {
                var img = spellIds[i];
                var key = spellKeys[i];
                bool isPassive = img.StartsWith("passive:");
                var imgFile = isPassive ? img.Replace("passive:", "") : img;
                var imgUrl = isPassive
                    ? $"https://ddragon.leagueoflegends.com/cdn/{version}/img/passive/{imgFile}"
                    : $"https://ddragon.leagueoflegends.com/cdn/{version}/img/spell/{imgFile}";

                var row = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    Margin = new Thickness(8, 2, 8, 2),
                    Cursor = Cursors.Hand,
                    Tag = $"Spell:{key}:{imgUrl}"
                };

                var icon = new System.Windows.Controls.Image { Width = 28, Height = 28, Margin = new Thickness(0, 0, 6, 0) };
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(imgUrl);
                // Decoding at 28 pixels wide keeps the bitmap at display size.
                bmp.DecodePixelWidth = 28;
                bmp.EndInit();
                icon.Source = bmp;
                row.Children.Add(icon);

                var label = new TextBlock { Text = key, Foreground = Brushes.White, FontSize = 11, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                row.Children.Add(label);

                row.MouseLeftButtonDown += (s, e) =>
                {
                    if (row.Tag is string tag)
                    {
                        // Arms placement without changing the tool, so with Draw active the next
                        // click still draws.
                        _pendingElementType = "Spell";
                        _pendingSpellData = tag;
                        MapCanvas.Cursor = Cursors.Cross;
                    }
                };
                _spellsPanel.Children.Add(row);
            }

            // Insert spells panel after camps panel
            if (CampsPanel.Parent is StackPanel parentStack)
            {
                // Placed directly after CampsPanel; if CampsPanel's parent is not a StackPanel,
                // the panel is not shown.
                var idx = parentStack.Children.IndexOf(CampsPanel) + 1;
                parentStack.Children.Insert(idx, _spellsPanel);
            }
        }

        /// <summary>
        /// Splits the label into at most three parts, so "Spell:Q:&lt;url&gt;" gives key "Q" and
        /// the address; a shorter label shows "?" with no image.
        /// </summary>
        private void DrawSpellIcon(PathElement el, double x, double y)
        {
            // Parse label: "Spell:Q:url"
            var parts = el.Label.Split(':', 3);
            var key = parts.Length > 1 ? parts[1] : "?";
            var url = parts.Length > 2 ? parts[2] : "";

            var container = new System.Windows.Controls.Grid { Width = 32, Height = 32 };
            if (!string.IsNullOrEmpty(url))
            {
                // An address that cannot be parsed only drops the image; the key badge is still
                // drawn.
                try
                {
                    var bmp = new System.Windows.Media.Imaging.BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = new Uri(url);
                    bmp.DecodePixelWidth = 32;
                    bmp.EndInit();
                    var img = new System.Windows.Controls.Image { Source = bmp, Width = 32, Height = 32, Opacity = 0.9 };
                    container.Children.Add(img);
                }
                catch { }
            }
            // Key badge in the bottom-right corner over the icon.
            container.Children.Add(new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(160, 0, 0, 0)),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                Child = new TextBlock { Text = key, Foreground = Brushes.White, FontSize = 8, FontWeight = FontWeights.Bold, Padding = new Thickness(2, 0, 2, 0) }
            });

            System.Windows.Controls.Canvas.SetLeft(container, x - 16);
            System.Windows.Controls.Canvas.SetTop(container, y - 16);
            DrawingCanvas.Children.Add(container);
        }

        private void SetActive_Click(object sender, RoutedEventArgs e)
        {
            // A path without an Id cannot be activated.
            if (_currentPath.Id == Guid.Empty) return;
            // Checks membership by Id, so a path not yet stored in the service is refused.
            if (!JunglePathService.Paths.Any(p => p.Id == _currentPath.Id))
            { MessageBox.Show(Loc.I.T.Strategy.Jungle.SaveBeforeActivate); return; }
            if (string.IsNullOrWhiteSpace(_currentPath.Champion))
            { MessageBox.Show(Loc.I.T.Strategy.Jungle.NeedChampionToActivate); return; }
            // Marks this path active for its champion in the service, then the list refresh shows
            // the star.
            JunglePathService.SetActiveForChampion(_currentPath.Id);
            RefreshPathList();
            MessageBox.Show(string.Format(Loc.I.T.Strategy.Jungle.ActiveSet, _currentPath.Name, _currentPath.Champion));
        }

        private void SharePath_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is checked here, not whether the path is stored.
            if (string.IsNullOrWhiteSpace(_currentPath.Name)) { MessageBox.Show(Loc.I.T.Strategy.Jungle.SaveBeforeShare); return; }
            var dialog = new PublishJunglePathWindow(_currentPath) { Owner = Window.GetWindow(this) };
            // The success message appears only when the dialog returns true.
            if (dialog.ShowDialog() == true)
                MessageBox.Show(Loc.I.T.Strategy.Jungle.Published, Loc.I.T.Common.SuccessTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
