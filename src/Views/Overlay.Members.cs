using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class Overlay : Window, ILocalizable
    {
        // --- CLICK-THROUGH (Win32) ---
        private const int HTTRANSPARENT = -1;
        private const int MA_NOACTIVATE = 3;

        // --- DURÉES ---
        private static readonly TimeSpan TickErrorDisplayDuration = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan BlockHiddenToastDuration = TimeSpan.FromSeconds(3);
        private static readonly TimeSpan RunePageNoticeDuration = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan CalibrationRetryInterval = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan CalibrationSettleDelay = TimeSpan.FromSeconds(3);
        private static readonly TimeSpan SpellBarRetryDelay = TimeSpan.FromSeconds(5);

        // --- POLICES ET COULEURS ---
        // Même police que les timers de la minimap (MinimapTimerStyle.LabelMetrics).
        private static readonly Typeface SpellValueTypeface =
            new(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
        private static readonly Color StatGreenColor = Color.FromRgb(100, 220, 100);
        private static readonly Color StatRedColor = Color.FromRgb(220, 80, 80);
        private static readonly Color TimelineTopColor = Color.FromRgb(139, 77, 168);
        private static readonly SolidColorBrush ComebackFacileBrush = FrozenBrush("#5DCAA5");
        private static readonly SolidColorBrush ComebackMoyenBrush = FrozenBrush("#EF9F27");
        private static readonly SolidColorBrush ComebackDifficileBrush = FrozenBrush("#E24B4A");
        private static readonly SolidColorBrush ComebackMutedBrush = FrozenBrush("#8888AA");

        /// <summary>Ligne du bloc stats : libellé en colonne fixe, valeur en gras (blanche sans comparaison).</summary>
        private void AddLabelStat(string label, string value, Color? color)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 1, 0, 1) };
            row.Children.Add(new TextBlock
            {
                Text = label,
                Width = StatsLabelColumnWidth,
                FontSize = StatsLabelFontSize,
                Foreground = new SolidColorBrush(Color.FromRgb(170, 170, 170)),
                VerticalAlignment = VerticalAlignment.Center,
            });
            row.Children.Add(new TextBlock
            {
                Text = value,
                FontSize = StatsLabelFontSize,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(color ?? Colors.White),
                VerticalAlignment = VerticalAlignment.Center,
            });
            StatsItemsPanel.Children.Add(row);
        }

        // =====================================================================
        // Structures de la minimap : position mesurée, stockée ou constante
        // =====================================================================
        private ResolvedStructurePosition? ResolveStructure(string key, IReadOnlyDictionary<string, (double X, double Y)> constants)
        {
            string? contexte = _calibKey ?? _minimapContextKey;
            return StructurePositions.Resolve(key, _structureSession.Result,
                contexte is null ? null : SettingsService.GetMinimapStructurePositions(contexte), constants);
        }

        private string StructureMeasurementStatus() => _structureSession.Describe();

        /// <summary>Captures en échec (runtime OpenCV absent…) : comme la barre des sorts, trois essais au plus.</summary>
        private int _structureCaptureFailures;

        /// <summary>
        /// Mesure des structures sur la minimap : cinq captures du carré du calque à partir de 60 s, jeu au premier
        /// plan, puis consensus enregistré pour le contexte.
        /// </summary>
        private void UpdateStructureMeasurement(double gameTime)
        {
            // Détection coupée à distance : aucune session liée, les fantômes restent affichés.
            if (!FeatureFlagService.IsEnabled("minimap_structure_detection_enabled") || _structureCaptureFailures >= 3) return;
            MinimapGeometry g = TimerLayerGeometry();
            if (!g.IsKnown) return;
            _structureSession.BindGeometry(g.Left, g.Top, g.Size);
            if (!_structureSession.ShouldCapture(gameTime)) return;
            if (CaptureGameArea() is not GameArea area || !GameWindowService.ForegroundForCapture().InForeground) return;

            // Carré du calque (DIP de la fenêtre) → pixels de la capture de l'écran principal.
            double sx = area.DpiX > 0 ? area.DpiX : 1, sy = area.DpiY > 0 ? area.DpiY : 1;
            var carre = new OpenCvSharp.Rect((int)Math.Round(g.Left * sx), (int)Math.Round(g.Top * sy),
                                             (int)Math.Round(g.Size * sx), (int)Math.Round(g.Size * sy));
            double sidePx = g.Size * sy;
            string? contexte = _calibKey ?? _minimapContextKey;
            int version = _structureSession.Version;
            _structureSession.MarkStarted(gameTime);
            _ = Task.Run(() =>
                {
                    using var screen = SpellDetectionService.CaptureScreen();
                    var clip = carre.Intersect(new OpenCvSharp.Rect(0, 0, screen.Cols, screen.Rows));
                    if (clip != carre) return null;   // carré hors écran : pas de mesure
                    using var map = new OpenCvSharp.Mat(screen, clip);
                    return StructureIconDetector.Detect(map);
                })
                .ContinueWith(t => Dispatcher.InvokeAsync(() =>
                {
                    if (t.IsFaulted)
                    {
                        _structureCaptureFailures++;
                        App.LogError("Overlay.UpdateStructureMeasurement", t.Exception);
                    }
                    if (!t.IsCompletedSuccessfully || t.Result is null)
                    {
                        _structureSession.CancelCapture(version);
                        return;
                    }
                    if (_structureSession.AddCapture(version, t.Result, sidePx) && _structureSession.IsComplete
                        && contexte is not null)
                        SettingsService.MergeMinimapStructurePositions(contexte, _structureSession.Result!, DateTime.Now);
                }));
        }

        /// <summary>Inhibiteur fictif (debug, ajustement) : l'équipe est le préfixe de la clé.</summary>
        private static LiveGameService.DownedInhib DebugStandingInhib(string key, double respawnAt)
            => new(key, key.Split('_')[0], respawnAt);

        /// <summary>
        /// Taille commune des chronos des tourelles du nexus pour les deux bases ; null tant qu'une base n'est pas
        /// résolue. Recalculée seulement quand la disposition change.
        /// </summary>
        private double? NexusTurretFont(double size, double orderInhibFont, double chaosInhibFont, MinimapLayerOffset? offset)
        {
            if (ResolveNexusBaseLayout("ORDER", size, offset!) is not { } order
                || ResolveNexusBaseLayout("CHAOS", size, offset!) is not { } chaos)
                return null;
            var key = new NexusTurretLayoutKey(size, orderInhibFont, VisualTreeHelper.GetDpi(this).PixelsPerDip, order, chaos)
            {
                ChaosFontSize = chaosInhibFont,
            };
            if (_t4LayoutKey != key)
            {
                _t4LayoutKey = key;
                _t4FontSize = MinimapTimerStyle.NexusTurretFontSize(key);
            }
            return _t4FontSize;
        }

        /// <summary>
        /// Compte à rebours centré en (x, y) du calque, gardé dans le carré, rempli de <paramref name="fill"/> sur un
        /// contour sombre (même technique que DrawSpellValue) ; son encre sert au click-through.
        /// </summary>
        private void DrawCountdown(double x, double y, string text, Color fill, double fontSize)
        {
            double side = InhibTimerCanvas.Width > 0 ? InhibTimerCanvas.Width : 150;
            double ppd = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var metrics = MinimapTimerStyle.LabelMetrics(fontSize, ppd);
            double left = Math.Clamp(x - metrics.Width / 2, 0, Math.Max(0, side - metrics.Width));
            double top = Math.Clamp(y - metrics.Height / 2, 0, Math.Max(0, side - metrics.Height));
            var geo = SpellText(text, fontSize).BuildGeometry(new Point(0, 0));
            var contour = new Path
            {
                Data = geo, Stroke = new SolidColorBrush(Color.FromRgb(15, 15, 15)),
                StrokeThickness = Math.Max(1.2, fontSize * 0.16), StrokeLineJoin = PenLineJoin.Round
            };
            Canvas.SetLeft(contour, left); Canvas.SetTop(contour, top);
            InhibTimerCanvas.Children.Add(contour);
            var remplissage = new Path { Data = geo, Fill = new SolidColorBrush(fill) };
            Canvas.SetLeft(remplissage, left); Canvas.SetTop(remplissage, top);
            InhibTimerCanvas.Children.Add(remplissage);
            _minimapTimerInk.Add(metrics.BoxAt((x, y), side));
        }

        private void DrawDebugCross(double x, double y)
        {
            const double bras = 4;
            InhibTimerCanvas.Children.Add(new Line { X1 = x - bras, Y1 = y, X2 = x + bras, Y2 = y, Stroke = Brushes.Magenta, StrokeThickness = 1 });
            InhibTimerCanvas.Children.Add(new Line { X1 = x, Y1 = y - bras, X2 = x, Y2 = y + bras, Stroke = Brushes.Magenta, StrokeThickness = 1 });
        }

        private void DrawMinimapDebugFrame(double size)
        {
            InhibTimerCanvas.Children.Add(new Rectangle { Width = size, Height = size, Stroke = Brushes.Magenta, StrokeThickness = 1 });
        }

        // =====================================================================
        // Conseils d'items contre l'équipe adverse (💡 du tracker)
        // =====================================================================
        private void ItemAdvice_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (_itemAdviceOverlay is null)
            {
                _itemAdviceOverlay = new ItemAdviceOverlay();
                _itemAdviceOverlay.Closed += (_, _) => _itemAdviceOverlay = null;   // fermée (Alt+F4) : une neuve au prochain clic
            }
            if (_itemAdviceOverlay.IsVisible) _itemAdviceOverlay.HidePanel();
            else _itemAdviceOverlay.ShowPanel();
        }
    }
}
