using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Interop;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class Overlay : Window, ILocalizable
    {
        private async Task UpdateSpellDamageDisplay(SpellData[] spells, int[] levels, ActivePlayerData playerData)
        {
            if (!DisplayConfig.ShowSpellDamage)
            {
                SpellDamagePanel.Visibility = Visibility.Collapsed;
                HideSpellValues();
                return;
            }

            SpellDamageContainer.Children.Clear();

            int skillIdx = 0;
            var values = new List<(double Damage, Color Color)>();
            foreach (var spell in spells)
            {
                // Le passif n'a pas de niveau : il suit un barème fixe (cf. SpellData.GetDamage)
                bool isP = spell.Id == "P";
                int level = isP ? 1 : (skillIdx < levels.Length ? levels[skillIdx] : 0);
                if (!isP) skillIdx++;

                double val = spell.GetDamage(level, playerData.AbilityPower, playerData.AttackDamage, playerData.BonusAD, playerData.MaxHealth);
                Color damageColor = isP ? Color.FromRgb(255, 165, 0) : GetDamageColor(spell);
                values.Add((val, damageColor));
            }

            var bar = _spellBar;
            if (bar != null && spells.Length == 5 && spells[0].Id == "P")
            {
                SpellDamagePanel.Visibility = Visibility.Collapsed;
                RenderSpellValues(bar, values);
                await Task.CompletedTask;
                return;
            }

            // Repli sans barre connue : comportement d'avant (le bloc sous la barre).
            HideSpellValues();
            foreach (var (val, color) in values)
            {
                var sb = new TextBlock
                {
                    Text = val <= 0 ? "-" : string.Format(Loc.I.Culture, "{0:F0}", val),
                    Foreground = new SolidColorBrush(color),
                    FontSize = 13,
                    FontWeight = FontWeights.Bold,
                    Width = 50,
                    Margin = new Thickness(4, 0, 4, 0),
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                SpellDamageContainer.Children.Add(sb);
            }

            SpellDamagePanel.Background = Brushes.Transparent;
            SpellDamagePanel.Padding = new Thickness(0);
            SpellDamagePanel.Visibility = Visibility.Visible;

            await Task.CompletedTask;
        }

        /// <summary>
        /// Règle la barre pour le contexte courant (sinon la loi si constantes prouvées, sinon
        /// détection seule par image). La barre de sorts dans le monde du jeu ne se déplace pas :
        /// un résultat n'est jamais retiré une fois posé.
        /// </summary>
        private void EnsureSpellBar(double gameTime)
        {
            // Zone de rendu du jeu = rectangle du minimap en DIP, et sa transformée DIP→pixel
            // de CETTE fenêtre (overlay ou test) au moment de la capture.
            var zone = MinimapArea();
            double dpiScale = _hwndSource?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;
            double widthPx = Math.Round(zone.Width * dpiScale), heightPx = Math.Round(zone.Height * dpiScale);
            string key = string.Create(CultureInfo.InvariantCulture,
                $"{widthPx}x{heightPx}@{zone.Left:F0},{zone.Top:F0}|gs{_spellGlobalScale?.ToString("F4", CultureInfo.InvariantCulture) ?? "?"}");

            if (key != _spellBarKey)
            {
                _spellBarKey = key;
                _spellBarAttempts = 0;
                _spellBarConfirmed = false;
                _spellBarNextAttempt = DateTime.MinValue;
                _spellBarProven = _spellGlobalScale is not null && SpellBarLaw.IsProven(widthPx, heightPx);
                // Appliquée tout de suite (contexte prouvé) : plus de bloc le temps de la détection.
                _spellBar = _spellBarProven
                    ? Offset(SpellBarLaw.Compute(zone.Width, zone.Height, _spellGlobalScale!.Value), zone.Left, zone.Top)
                    : null;
                GameWindowService.Diagnostic(SpellBarLogSource, _spellBarProven
                    ? $"contexte {key} PROUVÉ : valeurs posées par la loi, détection de confirmation à venir"
                    : $"contexte {key} NON PROUVÉ ou interface inconnue : détection seule, bloc d'avant d'ici là");
            }

            // La détection tourne tant qu'elle n'a pas confirmé la barre (jusqu'à 3 essais),
            // après 10 s de partie, et tant que les valeurs ne sont pas masquées (_maskApplied).
            if (_spellBarConfirmed || _spellBarAttempts >= SpellBarMaxAttempts || _spellBarDetecting ||
                DateTime.Now < _spellBarNextAttempt || gameTime < 10.0 ||
                !DisplayConfig.ShowSpellDamage || _maskApplied)
                return;

            if (CaptureGameArea() is not GameArea capture) return;
            var gameForeground = GameWindowService.ForegroundForCapture().Item1;
            if (!gameForeground) return; // un SendInput prendrait la touche de l'utilisateur
            _spellBarDetecting = true;
            _spellBarAttempts++;
            var launchedKey = key;
            var gs = _spellGlobalScale; var proven = _spellBarProven;
            _ = Task.Run(() => DetectSpellBar(capture, gs, proven))
                    .ContinueWith(t => Dispatcher.InvokeAsync(() =>
                    {
                        _spellBarDetecting = false;
                        if (t.IsFaulted) App.LogError("Overlay.SpellBar (capture / détection)", t.Exception);
                        if (launchedKey != _spellBarKey) return; // résolution changée pendant le calcul
                        OnSpellBarDetected(t.IsCompletedSuccessfully ? t.Result : null, capture, zone, key);
                    }));
        }

        /// <summary>Détection par image de la barre (surface d'écran au DPI réel), puis bornée à la zone.</summary>
        private static SpellBar? DetectSpellBar(GameArea zone, double? globalScale, bool proven)
        {
            using var screen = SpellDetectionService.CaptureScreen();
            var clip = new OpenCvSharp.Rect(zone.Left, zone.Top, zone.Width, zone.Height)
                .Intersect(new OpenCvSharp.Rect(0, 0, screen.Cols, screen.Rows));
            if (clip.Width < zone.Width / 2 || clip.Height < zone.Height / 2)
                return null; // zone hors écran, pas de mesure
            using var roi = new OpenCvSharp.Mat(screen, clip);
            // Échelle du jeu connue : attendu de la loi, ±6 px si prouvée, ±24 px sinon ;
            // échelle du jeu inconnue : pas d'attendu.
            SpellBarExpectation? attendu = globalScale is double gsOk
                ? SpellBarLaw.Expect(clip.Width, clip.Height, gsOk, proven ? 6 : 24)
                : null;
            return SpellBarDetector.Detect(roi, attendu);
        }

        private void OnSpellBarDetected(SpellBar? mesure, GameArea capture, Rect zone, string key)
        {
            if (mesure is null)
            {
                _spellBarNextAttempt = DateTime.Now + SpellBarRetryDelay;
                if (_spellBarAttempts >= SpellBarMaxAttempts)
                    GameWindowService.Diagnostic(SpellBarLogSource,
                        _spellBarProven
                            ? $"contexte {key} : barre non détectée en 3 essais — la loi reste appliquée"
                            : $"contexte {key} : barre non détectée en 3 essais — bloc d'avant (repli)",
                        true);
                return;
            }
            // Image capturée (pixels réels) → coordonnées DIP de l'overlay.
            double sx = capture.DpiX > 0 ? capture.DpiX : 1, sy = capture.DpiY > 0 ? capture.DpiY : 1;
            SpellSlot Dip(SpellSlot s) => new(zone.Left + s.CenterX / sx, zone.Top + s.CenterY / sy, s.Side / sy);
            var barre = new SpellBar(Dip(mesure.Passive), Dip(mesure.Q), Dip(mesure.W), Dip(mesure.E), Dip(mesure.R), mesure.Score);
            _spellBarConfirmed = true;

            if (_spellBarProven && _spellBar is not null)
            {
                // Loi appliquée : la détection ne sert qu'à confirmer, jamais à remplacer.
                const double SEUIL_DECROCHAGE = 2.0; // DIP de la maquette 1440
                double ecart = _spellBar.All.Zip(barre.All, (a, b) =>
                        Math.Max(Math.Abs(a.CenterX - b.CenterX), Math.Abs(a.CenterY - b.CenterY))).Max();
                var dansLaTolerance = ecart <= SEUIL_DECROCHAGE * zone.Height / 1440.0;
                GameWindowService.Diagnostic(SpellBarLogSource, dansLaTolerance
                        ? string.Create(CultureInfo.InvariantCulture, $"contexte {key} : détection CONFIRME la loi (écart max {ecart:F1} DIP)")
                        : string.Create(CultureInfo.InvariantCulture, $"contexte {key} : ÉCART détection / loi de {ecart:F1} DIP (> {SEUIL_DECROCHAGE * zone.Height / 1440.0:F1}) — la loi reste appliquée"),
                    !dansLaTolerance);
                return;
            }
            _spellBar = barre;
            GameWindowService.Diagnostic(SpellBarLogSource,
                string.Create(CultureInfo.InvariantCulture, $"contexte {key} : DÉTECTION SEULE — barre placée (pas {barre.Pitch:F1} DIP, score {mesure.Score:F0})"));
        }

        private static SpellBar Offset(SpellBar b, double dx, double dy)
        {
            SpellSlot O(SpellSlot s) => new(s.CenterX + dx, s.CenterY + dy, s.Side);
            return new SpellBar(O(b.Passive), O(b.Q), O(b.W), O(b.E), O(b.R), b.Score);
        }

        /// <summary>Oublie le contexte de la barre : le prochain passage refait le point.</summary>
        private void InvalidateSpellBar()
        {
            _spellBarKey = null;
        }

        private void HideSpellValues()
        {
            SpellValuesCanvas.Children.Clear();
            SpellValuesCanvas.Visibility = Visibility.Collapsed;
            _spellValueInk.Clear();
        }

        /// <summary>Pose la valeur de chaque sort dans sa case de la barre.</summary>
        private void RenderSpellValues(SpellBar barre, IReadOnlyList<(double Damage, Color Color)> valeurs)
        {
            SpellValuesCanvas.Children.Clear();
            _spellValueInk.Clear();
            double reglage = SettingsService.SpellDamageScale;
            double coteSort = 0.886 * barre.Pitch;
            var cases = barre.All;
            for (int i = 0; i < cases.Length && i < valeurs.Count; i++)
            {
                // Le passif garde sa propre taille ; les sorts prennent la cote de la grille.
                double cote = i == 0 ? cases[0].Side : coteSort;
                DrawSpellValue(valeurs[i].Damage, valeurs[i].Color, cases[i], cote, reglage);
            }
            SpellValuesCanvas.Visibility = Visibility.Visible;
        }

        /// <summary>Texte blanc dans la police des valeurs de sorts.</summary>
        private FormattedText SpellText(string texte, double taille) =>
            new(texte, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, SpellValueTypeface,
                emSize: taille, foreground: Brushes.White,
                pixelsPerDip: VisualTreeHelper.GetDpi(this).PixelsPerDip);

        /// <summary>Hauteur d'encre des chiffres par point de police (mesurée sur la police réelle).</summary>
        private double DigitRatio()
        {
            return _digitRatio ?? (_digitRatio =
                SpellText("0123456789", GoldDiffTopBelowTimeline).BuildGeometry(new Point(0, 0))
                    .Bounds.Height / GoldDiffTopBelowTimeline).Value;
        }

        private const double MargeCadreVitre = 7.0; // DIP maquette 1440

        private void DrawSpellValue(double degats, Color couleur, SpellSlot emplacement, double cote, double reglage)
        {
            var encadre = SpellDamageLayout.Box(emplacement, cote, reglage);
            double ratio = DigitRatio();
            double taille = encadre.DigitHeight / ratio;
            double tailleMin = MargeCadreVitre / ratio; // plancher absolu, partout
            string texte = SpellDamageLayout.Format(degats, Loc.I.Culture, false);
            var ft = SpellText(texte, taille);
            if (ft.Width > encadre.MaxWidth + 0.25)
            {
                // Trop large pour la place auto-mesurée : on réduit, sans jamais couper.
                taille = Math.Max(tailleMin, taille * encadre.MaxWidth / ft.Width * 0.98);
                if (taille <= tailleMin + 1e-9)
                    encadre = SpellDamageLayout.FloorBox(emplacement, cote);
                ft = SpellText(texte, taille);
                if (ft.Width > encadre.MaxWidth + 0.25 && degats >= 999.5)
                    ft = SpellText(SpellDamageLayout.Format(degats, Loc.I.Culture, true), taille);
            }
            double x = encadre.CenterX - ft.Width / 2;
            double y = encadre.Bottom - ft.Baseline; // ligne de base posée sur le bas de l'encadré

            // Contour noir sous la valeur (contraste maximum).
            var geo = ft.BuildGeometry(new Point(0, 0));
            double ep = Math.Max(1.2, taille * 0.16);
            var ombre = new Path
            {
                Data = geo, Stroke = new SolidColorBrush(Color.FromRgb(15, 15, 15)),
                StrokeThickness = ep, StrokeLineJoin = PenLineJoin.Round
            };
            Canvas.SetLeft(ombre, x); Canvas.SetTop(ombre, y);
            SpellValuesCanvas.Children.Add(ombre);
            var remplissage = new Path { Data = geo, Fill = new SolidColorBrush(couleur) };
            Canvas.SetLeft(remplissage, x); Canvas.SetTop(remplissage, y);
            SpellValuesCanvas.Children.Add(remplissage);
            // Encre rendue réelle (Fill ∪ Stroke) : jamais une encre plus large que ce qui est posé.
            var encre = geo.GetRenderBounds(new Pen(ombre.Stroke, ep) { LineJoin = PenLineJoin.Round });
            encre.Offset(x, y);
            _spellValueInk.Add(encre);
        }

        /// <summary>
        /// Encre rendue des valeurs posées dans les cases, en coordonnées de CETTE fenêtre.
        /// </summary>
        private IEnumerable<Rect> SpellValueInkInWindow()
        {
            if (SpellValuesCanvas.Visibility != Visibility.Visible || _spellValueInk.Count == 0)
                return Array.Empty<Rect>();
            GeneralTransform versFenetre;
            try { versFenetre = SpellValuesCanvas.TransformToAncestor(this); }
            catch { return Array.Empty<Rect>(); }
            return _spellValueInk.Select(r => versFenetre.TransformBounds(r)).ToArray();
        }

        private Color GetDamageColor(SpellData spell)
        {
            if (spell.Ratios.Count == 0) return Color.FromRgb(220, 220, 220);
            bool hasAP = spell.Ratios.Any(r => r.Stat == "@AbilityPower@");
            bool hasAD = spell.Ratios.Any(r => r.Stat == "@AttackDamage@" || r.Stat == "@BonusAttackDamage@");
            bool hasHP = spell.Ratios.Any(r => r.Stat == "@MaxHealth@" || r.Stat == "@BonusHealth@");

            if (hasAP && hasAD) return Color.FromRgb(200, 150, 255);
            if (hasAP) return Color.FromRgb(100, 200, 255);
            if (hasAD) return Color.FromRgb(255, 200, 50);
            if (hasHP) return Color.FromRgb(100, 220, 100);
            return Color.FromRgb(220, 220, 220);
        }

        private void CheckResolutionChange()
        {
            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            string current = $"{screen.Bounds.Width}x{screen.Bounds.Height}";
            if (_lastResolution != current)
            {
                _lastResolution = current;
                _spellsLoaded = false;
            }
        }

        private void RotateHorizontal_Click(object sender, RoutedEventArgs e)
        {
            EnemySpellsContainer.Orientation = Orientation.Horizontal;
            SettingsService.EnemyTrackerOrientation = "Horizontal";
            RebuildEnemyTracker();
        }

        private void RotateVertical_Click(object sender, RoutedEventArgs e)
        {
            EnemySpellsContainer.Orientation = Orientation.Vertical;
            SettingsService.EnemyTrackerOrientation = "Vertical";
            RebuildEnemyTracker();
        }

        private void RebuildEnemyTracker()
        {
            EnemySpellsContainer.Children.Clear();
            foreach (var enemy in _enemies)
            {
                EnemySpellsContainer.Children.Add(BuildEnemyRow(enemy));
            }
        }

        // ================================================================
        // Gold difference overlay
        // ================================================================
        private void UpdateGoldDiff()
        {
            var data = LiveGameService.GetGoldDiff();
            // Center horizontally
            double cx = MainCanvas.ActualWidth / 2;
            double w = GoldDiffPanel.ActualWidth > 0 ? GoldDiffPanel.ActualWidth : 120;
            Canvas.SetLeft(GoldDiffPanel, cx - w / 2);
            var cfg = DisplayConfig;
            Canvas.SetTop(GoldDiffPanel, cfg.UseTimelineView && cfg.ShowObjectiveTimers
                ? GoldDiffTopBelowTimeline
                : 10.0);

            var H = Loc.I.T.Overlay.Hud;
            int teamInt = data.TeamDiff;
            GoldDiffTeam.Text = string.Format(H.GoldTeam, FormatGold(teamInt));
            GoldDiffTeam.Foreground = GoldColor(teamInt);

            if (data.MyLane is { } lane)
            {
                int diff = lane.Diff;
                string roleLabel = lane.Position switch
                {
                    "TOP" => H.RoleTop,
                    "JUNGLE" => H.RoleJungle,
                    "MIDDLE" => H.RoleMid,
                    "BOTTOM" => H.RoleBot,
                    "UTILITY" => H.RoleSupport,
                    _ => lane.Position
                };
                GoldDiffLane.Text = roleLabel + "     " + FormatGold(diff);
                GoldDiffLane.Foreground = GoldColor(diff);
                GoldDiffLane.Visibility = Visibility.Visible;
            }
            else
            {
                GoldDiffLane.Visibility = Visibility.Collapsed;
            }

            GoldDiffPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// L'écart d'or s'affiche sur la colonne Gold du tableau des scores, une étiquette
        /// sur fond sombre au milieu de chaque ligne ; la couleur signe l'écart
        /// (vert = en avance, rouge = en retard).
        /// </summary>
        private void UpdateScoreboardGoldDiff(LiveGameService.GoldDiffData data)
        {
            ScoreboardGoldCanvas.Children.Clear();
            if (data.Lanes.Count == 0)
                return;

            double screenWidth = ActualWidth > 0 ? ActualWidth : SystemParameters.PrimaryScreenWidth;
            double screenHeight = ActualHeight > 0 ? ActualHeight : SystemParameters.PrimaryScreenHeight;
            double cx = screenWidth / 2.0;
            // Tableau des scores : tête à 28,75% de la hauteur, rangées de 7%.
            double scoreboardTop = screenHeight * 0.2875;
            double rowHeight = screenHeight * 0.07;
            var typeface = new Typeface("Segoe UI");

            for (int i = 0; i < data.Lanes.Count; i++)
            {
                int diff = data.Lanes[i].Diff;
                string text = FormatGold(diff);
                double width = new FormattedText(
                    text,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    14,
                    GoldColor(diff),
                    VisualTreeHelper.GetDpi(this).PixelsPerDip).Width
                    + StatsLabelFontSize;
                double height = StatsLabelFontSize * 2 - 2;
                var tb = new TextBlock
                {
                    Text = text,
                    Foreground = GoldColor(diff),
                    FontSize = 14,
                    FontWeight = FontWeights.Bold,
                    Background = new SolidColorBrush(Color.FromArgb(180, 0, 0, 0)),
                    Padding = new Thickness(6, 2, 6, 2)
                };
                double left = cx - width / 2.0;
                double top = scoreboardTop + i * rowHeight + rowHeight / 2.0 - height / 2.0;
                if (double.IsNaN(left) || double.IsInfinity(left)) left = 0;
                if (double.IsNaN(top) || double.IsInfinity(top)) top = 0;
                Canvas.SetLeft(tb, left);
                Canvas.SetTop(tb, top);
                ScoreboardGoldCanvas.Children.Add(tb);
            }
            ScoreboardGoldCanvas.Visibility = Visibility.Visible;
        }

        /// <summary>Signe explicite : « -415g » vu en jeu donnait à croire le contraire d'une ligne à l'autre.</summary>
        internal static string FormatGold(int diff) => diff >= 0 ? $"≈ +{diff}g" : $"≈ {diff}g";

        private SolidColorBrush GoldColor(int diff)
            => diff < 0
                ? new SolidColorBrush(StatRedColor)    // en retard
                : new SolidColorBrush(StatGreenColor); // en avance
    }
}
