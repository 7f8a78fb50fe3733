using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using WpfSize = System.Windows.Size;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class Overlay : Window, ILocalizable
    {
        // Hook ajouté à la chaîne WndProc de WPF : HTTRANSPARENT seulement là où le clic doit
        // partir au jeu ; sinon WPF décide. WM_MOUSEACTIVATE est traité à part.
        private nint OverlayHitTestHook(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            if (msg == WM_MOUSEACTIVATE) return OnMouseActivate(ref handled);
            if (msg != WM_NCHITTEST) return nint.Zero;
            if (_hwndSource?.CompositionTarget == null) return nint.Zero;
            int lp = (int)lParam.ToInt64();
            var screen = new System.Windows.Point((short)(lp & 0xFFFF), (short)((lp >> 16) & 0xFFFF));
            var wp = _hwndSource.CompositionTarget.TransformFromDevice.Transform(screen);
            double lx = wp.X - Left, ly = wp.Y - Top;     // px logiques DIP, repère fenêtre overlay
            if (ShouldClickThrough(lx, ly))
            {
                handled = true;
                return HTTRANSPARENT;                     // le clic part au jeu
            }
            return nint.Zero;                              // WPF décide
        }

        // Sur les cibles qui ne doivent pas activer l'overlay, le clic n'active pas la fenêtre :
        // le jeu garde le focus.
        private nint OnMouseActivate(ref bool handled)
        {
            NativePoint screenPoint;
            if (_hwndSource?.CompositionTarget == null || !GetCursorPos(out screenPoint))
                return nint.Zero;

            var screen = new System.Windows.Point(screenPoint.X, screenPoint.Y);
            var device = _hwndSource.CompositionTarget.TransformFromDevice.Transform(screen);
            var local = new System.Windows.Point(device.X - Left, device.Y - Top);

            if (!OverlayHitArbiter.KeepsGameActive(local, NoActivateRects()))
                return nint.Zero;

            handled = true;
            return MA_NOACTIVATE;              // l'overlay reste inactif
        }

        // Boutons de masquage des blocs, bouton d'édition des Stats et, pendant l'édition,
        // le panneau de l'éditeur. Un élément non affiché ne renvoie aucune Rect.
        private IEnumerable<Rect> NoActivateRects()
        {
            foreach (var (_, _, btn) in HideTargets())
            {
                if (ElementRectInWindow(btn) is Rect r) yield return r;
            }
            if (ElementRectInWindow(StatsEditButton) is Rect sr) yield return sr;
            if (_statsEditing && ElementRectInWindow(StatsEditorPanel) is Rect er) yield return er;
        }

        private bool ShouldClickThrough(double x, double y)
        {
            return OverlayHitArbiter.ShouldClickThrough(
                new System.Windows.Point(x, y),
                CurrentMinimapGeometry().FrameZone,
                ElementRectInWindow(MinimapCalibOutline),
                InteractiveRects(),
                WeakPassThroughRects());
        }

        private void StartClickThroughWatcher()
        {
            // Re-bascule le click-through selon la position de la souris, toutes les 30 ms.
            _clickThroughTimer.Interval = TimeSpan.FromMilliseconds(30);
            _clickThroughTimer.Tick += (s, e) => UpdateClickThroughStyle();
            _clickThroughTimer.Start();
        }

        // Bit WS_EX_TRANSPARENT ajusté au point de la souris. Sur exception, le watcher s'arrête
        // et la fenêtre redevient non passante.
        private void UpdateClickThroughStyle()
        {
            var hwnd = _hwndSource?.Handle ?? nint.Zero;
            if (hwnd == nint.Zero || _hwndSource?.CompositionTarget == null) return;
            try
            {
                bool through = false;
                // Pendant un drag de bloc, la fenêtre reste non passante.
                if (!IsPanelDragInProgress() && GetCursorPos(out var screen))
                {
                    var device = _hwndSource.CompositionTarget.TransformFromDevice
                                    .Transform(new System.Windows.Point(screen.X, screen.Y));
                    var local = new System.Windows.Point(device.X - Left, device.Y - Top);
                    UpdateStatsEditorHover(local);
                    through = ShouldClickThrough(local.X, local.Y);
                }
                ApplyClickThroughStyle(hwnd, through);
            }
            catch (Exception ex)
            {
                // Ne pas spammer le log a 30 ms : on arrete le watcher.
                _clickThroughTimer.Stop();
                App.LogError("Overlay.UpdateClickThroughStyle", ex);
                try { ApplyClickThroughStyle(hwnd, false); }
                catch { _clickThroughApplied = false; }
            }
        }

        /// <summary>
        /// Écrit le bit WS_EX_TRANSPARENT seulement quand l'état demandé change.
        /// </summary>
        private void ApplyClickThroughStyle(nint hwnd, bool through)
        {
            if (through == _clickThroughApplied) return;
            var currentStyle = GetWindowLongPtr(hwnd, GWL_EXSTYLE).ToInt64();
            var desiredStyle = through
                ? (currentStyle | WS_EX_TRANSPARENT)
                : (currentStyle & ~WS_EX_TRANSPARENT);
            SetWindowLongPtr(hwnd, GWL_EXSTYLE, new nint(desiredStyle));
            _clickThroughApplied = through;
        }

        private bool IsPanelDragInProgress()
            => _isDragging || _todoDragging || _statsDragging || _comebackDragging || _pathListDragging || _itemBuildDragging;

        private OverlayConfig DisplayConfig
            => OverlayBlocks.ApplySessionMask(OverlayConfigService.EffectiveConfig, _hiddenThisGame);

        // Cibles du masque de session. Map bloc → (élément, bouton de masquage) calculée une fois :
        // les boutons partagent BlockHide_Click, qui retrouve sa cible par sa source.
        private (FrameworkElement Element, OverlayBlock Block, Button Hide)[] HideTargets() =>
            _hideTargets ??= new (FrameworkElement Element, OverlayBlock Block, Button Hide)[]
            {
                (GoldDiffPanel, OverlayBlock.GoldDiff, GoldDiffHideBtn),
                (EnemyTrackerBorder, OverlayBlock.EnemyTracker, TrackerHideBtn),
                (TodoPanel, OverlayBlock.Todo, TodoHideBtn),
                (StatsPanel, OverlayBlock.Stats, StatsHideBtn),
                (ComebackPanel, OverlayBlock.Comeback, ComebackHideBtn),
                (PathListPanel, OverlayBlock.PathList, PathListHideBtn),
                (ItemBuildPanel, OverlayBlock.ItemBuild, ItemBuildHideBtn),
            };

        private void UpdateStatsEditorHover(System.Windows.Point p)
        {
            if (!_statsEditing) return;
            if (!_maskApplied && ElementRectInWindow(StatsPanel) is Rect rect && rect.Contains(p))
                return;
            EndStatsEdit();
        }

        private void BlockHide_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var target = HideTargets().FirstOrDefault(t => t.Hide == sender);
            if (target.Hide == null) return;
            if (target.Block == OverlayBlock.Stats) EndStatsEdit();
            var anchor = ElementRectInWindow(target.Element);
            _hiddenThisGame.Add(target.Block);
            target.Element.Visibility = Visibility.Collapsed;
            ShowBlockHiddenToast(anchor);
        }

        private void ShowBlockHiddenToast(Rect? near)
        {
            BlockHiddenToast.Visibility = Visibility.Visible;
            BlockHiddenToast.UpdateLayout();
            double w = BlockHiddenToast.ActualWidth, h = BlockHiddenToast.ActualHeight;
            // Le toast apparaît là où le bloc était (coordonnées fenêtre overlay), clampé dans
            // l'overlay.
            double x = near is Rect r ? r.Left : (ActualWidth - w) / 2;
            double y = near is Rect r2 ? r2.Top : ActualHeight * 0.2;
            Canvas.SetLeft(BlockHiddenToast, Math.Max(0, Math.Min(x, ActualWidth - w)));
            Canvas.SetTop(BlockHiddenToast, Math.Max(0, Math.Min(y, ActualHeight - h)));
            _blockHiddenToastTimer.Stop();
            _blockHiddenToastTimer.Start();
        }

        private void HideBlockHiddenToast()
        {
            _blockHiddenToastTimer.Stop();
            BlockHiddenToast.Visibility = Visibility.Collapsed;
        }

        // L'overlay dit une fois par partie quelle page de runes a été appliquée.
        private void TryShowRunePageNotice(string champName, double gameTime)
        {
            if (_runePageNoticeDone || gameTime <= 0 || string.IsNullOrEmpty(champName)) return;
            if (ScoreboardShopMaskActive) return;   // scoreboard/shop : pas de notices
            _runePageNoticeDone = true;
            var text = RunePageService.NoticeText(
                RunePageService.NoticeFor(RunePageService.LastResult, champName, DateTime.Now),
                Loc.I.T.Overlay.Runes);
            if (text == null || RunePageService.LastResult is not RunePageResult notice) return;
            RunePageNoticeText.Text = text;
            RunePageNotice.Visibility = Visibility.Visible;
            RunePageNotice.UpdateLayout();
            Canvas.SetLeft(RunePageNotice, Math.Max(0, (ActualWidth - RunePageNotice.ActualWidth) / 2));
            Canvas.SetTop(RunePageNotice, ActualHeight * 0.2);
            _runePageNoticeTimer.Start();
            OverlaySessionService.ReportRunePageNoticeShown(notice);
        }

        private void HideRunePageNotice()
        {
            _runePageNoticeTimer.Stop();
            _runePageNoticeCutByMask = false;
            RunePageNotice.Visibility = Visibility.Collapsed;
        }

        private bool ScoreboardShopMaskActive
            => SettingsService.HideOverlayOnScoreboardShop && (_lastTabState || _shopToggleActive);

        // La fenêtre overlay est thread-bound : les appels d'un autre thread sont renvoyés
        // sur le Dispatcher.
        private void OnRestoreHiddenBlocks()
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(OnRestoreHiddenBlocks); return; }
            if (_hiddenThisGame.Count == 0) return;
            _hiddenThisGame.Clear();
            HideBlockHiddenToast();
            ApplyOverlayConfig();
            ApplyOverlayVisibility();
        }

        private void OnOverlayLayoutReset()
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(OnOverlayLayoutReset); return; }
            LoadTrackerPosition();
            // La position du panel de recommandation suit aussi le reset.
            Canvas.SetLeft(ItemBuildPanel, SettingsService.ItemBuildPanelLeft);
            Canvas.SetTop(ItemBuildPanel, SettingsService.ItemBuildPanelTop);
            var orientation = SettingsService.EnemyTrackerOrientation == "Horizontal"
                ? Orientation.Horizontal : Orientation.Vertical;
            if (EnemySpellsContainer.Orientation != orientation)
            {
                EnemySpellsContainer.Orientation = orientation;
                RebuildEnemyTracker();
            }
            if (PathListPanel.Visibility == Visibility.Visible) PositionPathListPanel();
            _spellsLoaded = false;
            InvalidateSpellBar();
            ApplyOverlayConfig();
            ApplyOverlayVisibility();
        }

        // Blocs déplaçables : pas de position qui chevauche le minimap calibré. Au lâcher d'un
        // drag, un bloc qui empiète sur la zone protégée retourne à sa position d'origine.
        private bool CommitPanelDrop(FrameworkElement panel, double originLeft, double originTop)
        {
            var rect = new Rect(Canvas.GetLeft(panel), Canvas.GetTop(panel),
                panel.ActualWidth, panel.ActualHeight);
            if (rect.Width <= 0 || rect.Height <= 0) return true;
            if (!OverlapsMinimapZone(rect)) return true;
            Canvas.SetLeft(panel, originLeft);
            Canvas.SetTop(panel, originTop);
            return false;
        }

        private bool OverlapsMinimapZone(Rect rect)
        {
            var zone = CurrentMinimapGeometry().FrameZone;
            return zone.Size > 0 && rect.IntersectsWith(new Rect(zone.Left, zone.Top, zone.Size, zone.Size));
        }

        private IEnumerable<Rect> InteractiveRects()
        {
            foreach (var element in _interactiveElements ??=
                new FrameworkElement[] { EnemyTrackerBorder, TodoPanel, StatsPanel, ComebackPanel, MinimapCalibBanner, PathListPanel, ItemBuildHeader, ItemBuildSelectorPanel, GoldDiffHideBtn })
            {
                if (ElementRectInWindow(element) is Rect r) yield return r;
            }
        }

        private IEnumerable<Rect> WeakPassThroughRects()
        {
            if (ElementRectInWindow(ItemBuildPanel) is Rect ib) yield return ib;
            if (ElementRectInWindow(BlockHiddenToast) is Rect bh) yield return bh;
            if (ElementRectInWindow(RunePageNotice) is Rect rn) yield return rn;
            if (ElementRectInWindow(MinimapDebugPanel) is Rect dbg) yield return dbg;

            // Blocs purement décoratifs.
            foreach (var element in TransparentBlocks())
                if (ElementRectInWindow(element) is Rect r) yield return r;

            foreach (var rect in MinimapTimerInkInWindow())
                yield return rect;

            foreach (var rect in SpellValueInkInWindow())
                yield return rect;
        }

        private FrameworkElement[] TransparentBlocks()
            => _transparentBlocks ??= new FrameworkElement[] { OrderPanel, ChaosPanel, TimelinePanel, ClassicTimersPanel, SpellDamagePanel };

        private IEnumerable<Rect> MinimapTimerInkInWindow()
        {
            if (InhibTimerPanel.Visibility != Visibility.Visible || _minimapTimerInk.Count == 0)
                return Array.Empty<Rect>();
            GeneralTransform transform;
            try { transform = InhibTimerCanvas.TransformToAncestor(this); }
            catch { return Array.Empty<Rect>(); }
            var rects = new Rect[_minimapTimerInk.Count];
            for (var i = 0; i < rects.Length; i++)
                rects[i] = transform.TransformBounds(_minimapTimerInk[i]);
            return rects;
        }

        // Rect d'un élément dans les coordonnées de la fenêtre overlay (même espace que les
        // positions Canvas des blocs) ; null s'il n'est pas affiché.
        private Rect? ElementRectInWindow(FrameworkElement element)
        {
            if (element.Visibility != Visibility.Visible) return null;
            if (element.ActualWidth <= 0 || element.ActualHeight <= 0) return null;
            try { return new Rect(element.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0)), new System.Windows.Size(element.ActualWidth, element.ActualHeight)); }
            catch { return null; }
        }

        private void TryCalibrateMinimap(double gameTime)
        {
            if (_calibDone || _calibRunning) return;
            // gameTime == 0 : pas encore d'horloge de jeu, rien à calibrer.
            if (gameTime <= 0) return;
            if (DateTime.Now - _calibLastAttempt < CalibrationRetryInterval) return;
            if (DateTime.Now < _calibNotBefore) return;
            if (_calibAttempts >= MaxCalibrationAttempts)
            {
                _calibDone = true;   // plus de tentatives
                App.LogError("Overlay.TryCalibrateMinimap", new InvalidOperationException(
                    $"Calibrage minimap abandonné après {MaxCalibrationAttempts} tentatives — " +
                    "voir les lignes SORTIE 4/4 pour la cause. Hors contexte prouvé, le calibrage manuel " +
                    "a été proposé (ligne CALIBRAGE MANUEL PROPOSÉ) ; sinon l'overlay reste sur la loi de taille."));
                return;
            }
            var zone = CaptureGameArea();
            // Capture possible seulement si le jeu est au premier plan : sinon la tentative est
            // reportée sans compter d'essai (journalisé une seule fois).
            if (zone != null)
            {
                var (inForeground, foreground) = GameWindowService.ForegroundForCapture();
                if (!inForeground)
                {
                    if (!_calibDeferred)
                    {
                        _calibDeferred = true;
                        App.LogError("Overlay.TryCalibrateMinimap", new InvalidOperationException(
                            "tentative de calibrage REPORTÉE — le jeu n'est pas au premier plan (premier plan : " +
                            foreground + "). Elle partira dès son retour, sans compter d'essai."));
                    }
                    return;
                }
            }
            _calibDeferred = false;
            _calibRunning = true;
            if (zone != null) _calibAttempts++;
            _calibLastAttempt = DateTime.Now;
            RunCalibrationAttemptAsync(zone, _calibGeneration);
        }

        /// <summary>Zone de capture du jeu (px physiques) — null sans jeu lisible sur l'écran primaire.</summary>
        private GameArea? CaptureGameArea()
        {
            var dpi = _hwndSource?.CompositionTarget?.TransformToDevice;
            return AreaOf(GameWindowService.Current, dpi?.M11 ?? 1.0, dpi?.M22 ?? 1.0);
        }

        /// <summary>Géométrie px physiques d'un jeu observé, relative à son écran.</summary>
        private static GameArea? AreaOf(GameWindowSnapshot? jeu, double dpiX, double dpiY)
        {
            // Jeu absent, minimisé, hors écran primaire ou sans zone client : pas de zone.
            if (jeu == null || jeu.IsMinimized || !jeu.MonitorIsPrimary || jeu.Client.IsEmpty) return null;
            return new GameArea(
                jeu.Client.Left - jeu.Monitor.Left, jeu.Client.Top - jeu.Monitor.Top,
                jeu.Client.Width, jeu.Client.Height, dpiX, dpiY);
        }

        /// <summary>Zone du jeu en DIP, repère fenêtre WPF ; tout l'overlay si le jeu n'est pas lisible.</summary>
        private Rect MinimapArea()
        {
            var (ow, oh) = OverlaySize();
            if (CaptureGameArea() is not GameArea game) return new Rect(0, 0, ow, oh);
            var dpiX = game.DpiX > 0 ? game.DpiX : 1.0;       // px physiques ⇒ px DIP
            var dpiY = game.DpiY > 0 ? game.DpiY : 1.0;
            return new Rect(game.Left / dpiX, game.Top / dpiY, game.WidthDip, game.HeightDip);
        }

        private async System.Threading.Tasks.Task RunCalibrationAttemptAsync(GameArea? zone, int generation)
        {
            try
            {
                // Le fournisseur de zone relit la fenêtre du jeu avec le DPI de la zone initiale.
                var outcome = await MinimapDetectionService.EnsureCalibratedAsync(
                    zone, () =>
                    {
                        if (zone is not GameArea area) return null;
                        return AreaOf(GameWindowService.Current, area.DpiX, area.DpiY);
                    });
                if (MinimapDetectionService.IsSettled(outcome) && generation == _calibGeneration)
                    _calibDone = true;
                // Après trois échecs, le calibrage manuel est proposé.
                bool proposed = MinimapDetectionService.CountsAsFailedAttempt(outcome)
                    && generation == _calibGeneration
                    && ++_calibFailed >= 3
                    && MinimapDetectionService.ProposeManualCalibration(zone, _calibFailed)
                        == CalibrationOutcome.Proposed;
                if (proposed && generation == _calibGeneration)
                    _calibDone = true;   // proposition = fin des tentatives
            }
            catch (Exception ex)
            {
                if (generation == _calibGeneration)
                    _calibDone = true;   // une erreur ne relance pas le calibrage
                App.LogError("Overlay.RunCalibrationAttemptAsync", ex);
            }
            finally
            {
                _calibRunning = false;
            }
        }

        private void OnMinimapCalibrationProposed(string key, MinimapCandidate candidate)
        {
            _ = Dispatcher.InvokeAsync(() =>
            {
                _calibKey = key;
                _calibCandidate = candidate;
                _calibArea = MinimapArea();
                _calibManual = SettingsService.GetMinimapCalibration(key)?.Source == "Manual";
                RenderCalibrationProposal();
            });
        }

        private void RenderCalibrationProposal()
        {
            if (_calibKey == null) return;
            var geom = CalibCandidateInOverlay();     // même référentiel que le rendu du minimap
            Canvas.SetLeft(MinimapCalibOutline, geom.Left);
            Canvas.SetTop(MinimapCalibOutline, geom.Top);
            MinimapCalibOutline.Width = geom.Size;
            MinimapCalibOutline.Height = geom.Size;
            MinimapCalibOutline.Visibility = Visibility.Visible;
            var calStr = Loc.I.T.Overlay.Calib;
            MinimapCalibTitle.Text = _calibManual ? calStr.ManualTitle : calStr.Title;
            MinimapCalibHint.Text = _calibManual ? calStr.ManualHint : calStr.Hint;
            MinimapCalibMeasure.Text = string.Format(_calibManual ? calStr.ManualMeasure : calStr.Measure, _calibCandidate.Side);
            // Correction fine des couches.
            _layerOffsetDraft ??= SettingsService.GetMinimapLayerOffset(_calibKey)?.Copy() ?? new MinimapLayerOffset();
            ShowTimerBanner(false);
        }

        private void ShowTimerBanner(bool timersOnly)
        {
            var calibration = timersOnly ? Visibility.Collapsed : Visibility.Visible;
            var timersOnlyVisibility = timersOnly ? Visibility.Visible : Visibility.Collapsed;
            MinimapCalibTitle.Visibility = calibration;
            MinimapCalibMeasure.Visibility = calibration;
            MinimapCalibHint.Visibility = calibration;
            MinimapCalibSideButtons.Visibility = calibration;
            MinimapCalibRejectButton.Visibility = calibration;
            MinimapTimersTitle.Visibility = timersOnlyVisibility;
            MinimapTimersCancelButton.Visibility = timersOnlyVisibility;
            MinimapCalibBanner.Visibility = Visibility.Visible;
            MinimapCalibBanner.UpdateLayout();
            Canvas.SetLeft(MinimapCalibBanner, (ActualWidth - MinimapCalibBanner.ActualWidth) / 2);
            Canvas.SetTop(MinimapCalibBanner, (ActualHeight - MinimapCalibBanner.ActualHeight) / 2);
            UpdateInhibLayer();
        }
    }
}
