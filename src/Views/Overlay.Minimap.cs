#nullable enable
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Logiciel_Assistant_LOL.Views;

public partial class Overlay : Window, ILocalizable
{
    #region Minimap: navigation overlay position (like-for-like)

    /// <summary>
    /// Déplace le calque des structures en palliers exacts (correction fine du recalage auto).
    /// L/R/U/D = gauche/droite/haut/bas (nombre de pixels en suffixe, 1 par défaut), S-/S+ = taille −/+.
    /// Enregistré par le bouton Confirmer — « Fermer » ne sauvegarde pas.
    /// </summary>
    private void MinimapTimersNudge_Click(object sender, RoutedEventArgs e)
    {
        if (_layerOffsetDraft is null || sender is not Button { Tag: string tag })
        {
            return;
        }
        MinimapGeometry geometry = TimerLayerGeometry();
        if (_layerOffsetDraft is null)
        {
            return;   // géométrie changée : l'ajustement en cours a été abandonné
        }
        double size = geometry.Size;
        bool scale = tag.StartsWith('S');
        int pixels = !scale && tag.Length > 1 && int.TryParse(tag.AsSpan(1), out int n) ? n : 1;
        double step = size > 0 ? pixels / size : 0;
        double dx = _layerOffsetDraft.Dx;
        double dy = _layerOffsetDraft.Dy;
        double sc = _layerOffsetDraft.Scale;
        switch (scale ? tag : tag[..1])
        {
            case "L": dx -= step; break;
            case "R": dx += step; break;
            case "U": dy -= step; break;
            case "D": dy += step; break;
            case "S-": sc -= 0.005; break;
            case "S+": sc += 0.005; break;
            default: return;
        }
        (_layerOffsetDraft.Dx, _layerOffsetDraft.Dy, _layerOffsetDraft.Scale) =
            MinimapLayerLayout.Clamp(dx, dy, Math.Round(sc, 4));
        UpdateInhibLayer();
    }

    private void MinimapTimersReset_Click(object sender, RoutedEventArgs e)
    {
        if (_layerOffsetDraft is null)
        {
            return;
        }
        _layerOffsetDraft = new MinimapLayerOffset();   // valeurs par défaut ; le bouton Confirmer enregistre
        UpdateInhibLayer();
    }

    private void MinimapTimersCancel_Click(object sender, RoutedEventArgs e)
    {
        CloseTimerBanner();
    }

    private void SaveLayerOffsetDraft(string? key)
    {
        if (key is null || _layerOffsetDraft is null)
        {
            return;
        }

        _layerOffsetDraft.MeasuredAt = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        SettingsService.SaveMinimapLayerOffset(key, _layerOffsetDraft);
    }

    /// <summary>Ferme le bandeau-ajustement (bouton Retour, cadre confirmé, ou reconfiguration app).</summary>
    private void CloseTimerBanner()
    {
        _adjustingTimersOnly = false;
        _layerOffsetDraft = null;
        MinimapCalibBanner.Visibility = Visibility.Collapsed;
        UpdateInhibLayer();
    }

    /// <summary>Bouton MAJ dans l'UI app : même ajustement que l'overlay (contexte hors partie = résolu).</summary>
    private void OnAdjustMinimapTimers()
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(OnAdjustMinimapTimers);
            return;
        }
        if (_calibKey is not null || _minimapContextKey is null)
        {
            return;   // pendant une calibration le bandeau sert déjà, fermer serait sauvage
        }
        _adjustingTimersOnly = true;
        _layerOffsetDraft = SettingsService.GetMinimapLayerOffset(_minimapContextKey)?.Copy() ?? new MinimapLayerOffset();
        ShowTimerBanner(timersOnly: true);
    }
    #endregion

    #region Minimap: calibration banner ("Confirm detection")

    private void MinimapCalibAdjust_Click(object sender, RoutedEventArgs e)
    {
        if (_calibKey is null || sender is not Button { Tag: { } tag } || !int.TryParse(tag.ToString(), out int delta))
        {
            return;
        }
        bool leftHalf = _calibCandidate.Left + _calibCandidate.Side / 2.0 < _calibArea.Width / 2.0;
        int maxSide = (int)Math.Round(Math.Min(_calibArea.Width, _calibArea.Height));
        delta = Math.Clamp(_calibCandidate.Side + delta, 20, Math.Max(20, maxSide)) - _calibCandidate.Side;
        if (delta == 0)
        {
            return;
        }
        if (MinimapGeometryService.ResizeAnchoredToCorner(
                _calibCandidate, delta, _calibArea.Width, _calibArea.Height, leftHalf) is not { } resized)
        {
            return;
        }
        _calibCandidate = resized;
        RenderCalibrationProposal();
    }

    private void MinimapCalibConfirm_Click(object sender, RoutedEventArgs e)
    {
        if (_adjustingTimersOnly)
        {
            SaveLayerOffsetDraft(_minimapContextKey);   // bouton Retour : contexte déjà résolu (pas de recalibration)
            CloseTimerBanner();
            return;
        }
        SaveLayerOffsetDraft(_calibKey);
        CloseCalibrationBanner("Confirmed");
    }

    private void MinimapCalibReject_Click(object sender, RoutedEventArgs e)
    {
        CloseCalibrationBanner("Rejected");
    }

    private void CloseCalibrationBanner(string status)
    {
        if (_calibKey is null)
        {
            return;
        }
        string key = _calibKey;
        MinimapCalibration cal = SettingsService.GetMinimapCalibration(key) ?? new MinimapCalibration();
        cal.Side = _calibCandidate.Side;
        cal.Left = _calibCandidate.Left;
        cal.Top = _calibCandidate.Top;
        cal.Status = status;
        SettingsService.SaveMinimapCalibration(key, cal);
        if (_calibManual)
        {
            // Apprentissage silencieux : la mesure et le verdict sont ENSEMBLE ; aucune action produit n'en dépend.
            MinimapDetectionService.LogManualVerdict(
                key, cal, status == "Confirmed" ? SettingsService.GetMinimapLayerOffset(key) : null);
        }
        _calibManual = false;
        _calibKey = null;
        _layerOffsetDraft = null;   // déjà enregistré ci-dessus si confirmé
        MinimapCalibBanner.Visibility = Visibility.Collapsed;
        MinimapCalibOutline.Visibility = Visibility.Collapsed;
        if (status == "Confirmed")
        {
            ResolveMinimapGeometry();       // la géométrie candidate devient la géométrie persistée
            LoadTrackerPosition();
            MinimapDetectionService.CheckStoredAffinity(key, ActualHeight);
        }
        UpdateInhibLayer();
    }
    #endregion

    #region Minimap: geometry from Overlay\game.cfg

    /// <summary>
    /// Taille de l'overlay en DIP ; l'écran principal en dernier recours tant que l'overlay n'est pas encore mesuré.
    /// </summary>
    private (double Width, double Height) OverlaySize() =>
        (ActualWidth > 0 ? ActualWidth : SystemParameters.PrimaryScreenWidth,
         ActualHeight > 0 ? ActualHeight : SystemParameters.PrimaryScreenHeight);

    /// <summary>Géométrie minimap (taille + position) servie par MinimapGeometryService.</summary>
    private void ResolveMinimapGeometry()
    {
        _configWatch.Prime();
        Rect area = MinimapArea();
        _minimapGeometry = MinimapGeometryService.Resolve(
            area.Left, area.Top, area.Width, area.Height, _hwndSource?.CompositionTarget?.TransformToDevice.M22 ?? 1);
        _minimapResolvedArea = area;
        _minimapContextKey = MinimapGeometryService.CurrentCalibrationKey(area.Width, area.Height)
                             ?? MinimapGeometryService.UnreadableConfigKey((int)area.Width, (int)area.Height);
        _minimapContextSignature = MinimapGeometryService.CurrentContextSignature(area.Width, area.Height)
                                   ?? _minimapContextKey;
        _spellGlobalScale = MinimapGeometryService.CurrentGlobalScale();
        InvalidateSpellBar();                       // retaillée : la barre est reconstruite à la demande
    }

    /// <summary>Décalage du calque pour l'ancrage ACTIF : brouillon de l'ajustement, sinon le persisté
    /// pour la calibration en attente ou le contexte courant.</summary>
    private MinimapLayerOffset? CurrentLayerOffset()
    {
        if (_layerOffsetDraft is not null)
        {
            return _layerOffsetDraft;
        }
        string? key = _calibKey ?? _minimapContextKey;
        return key is null ? null : SettingsService.GetMinimapLayerOffset(key);
    }

    /// <summary>Géométrie du calque minimap : la proposition pendant une calibration (le calque y
    /// suit la candidate), sinon la géométrie normale.</summary>
    private MinimapGeometry TimerLayerGeometry() =>
        _calibKey is null ? CurrentMinimapGeometry() : CalibCandidateInOverlay();

    /// <summary>
    /// Géométrie candidate projetée dans l'overlay.
    /// </summary>
    private MinimapGeometry CalibCandidateInOverlay()
    {
        bool leftHalf = _calibCandidate.Left + _calibCandidate.Side / 2.0 < _calibArea.Width / 2.0;
        return MinimapGeometryService.FromFrame(_calibCandidate.Side, _calibArea.Width, _calibArea.Height, leftHalf, true)
            .Offset(_calibArea.Left, _calibArea.Top);
    }

    private bool TimerBannerOpen => _calibKey is not null || _adjustingTimersOnly;

    /// <summary>
    /// Géométrie minimap courante : recalculée dès que la zone minimap de l'overlay change,
    /// avec relance de la calibration si une géométrie suivait déjà cet overlay.
    /// </summary>
    private MinimapGeometry CurrentMinimapGeometry()
    {
        Rect area = MinimapArea();
        if (MinimapGeometryService.NeedsResolve(_minimapResolvedArea.Width, _minimapResolvedArea.Height,
                                                area.Width, area.Height)
            || Math.Abs(area.Left - _minimapResolvedArea.Left) >= 1
            || Math.Abs(area.Top - _minimapResolvedArea.Top) >= 1)
        {
            bool fromKnown = _minimapResolvedArea.Width > 0;
            ResolveMinimapGeometry();
            if (fromKnown)
            {
                // Seulement si une géométrie suivait déjà cet overlay : la toute première résolution
                // (avant la calibration initiale) n'a rien à annuler.
                RestartMinimapCalibration();
                _calibNotBefore = DateTime.Now + CalibrationSettleDelay;
            }
        }
        return _minimapGeometry;
    }

    /// <summary>Cale l'overlay sur l'écran principal quand sa taille a changé.</summary>
    private void FollowPrimaryScreen()
    {
        double width = SystemParameters.PrimaryScreenWidth;
        double height = SystemParameters.PrimaryScreenHeight;
        if (Math.Abs(Width - width) < 1 && Math.Abs(Height - height) < 1)
        {
            return;
        }
        Width = width;
        Height = height;
        Left = 0;
        Top = 0;
    }

    /// <summary>Recalibration demandée par l'app : géométrie résolue de nouveau puis détection relancée.</summary>
    private void OnRecalibrateMinimap()
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(OnRecalibrateMinimap);
            return;
        }
        ResolveMinimapGeometry();
        RestartMinimapCalibration();
    }
    #endregion

    #region Minimap: game.cfg watch (follow RC changes mid-game)

    /// <summary>
    /// game.cfg surveillé en partie : une réécriture qui change le contexte recalcule la géométrie et relance
    /// (ou non) la détection selon GameConfigWatch.Decide ; une réécriture au même contexte ne change rien.
    /// </summary>
    private void FollowGameConfig()
    {
        Rect area = _minimapResolvedArea;
        if (area.Width <= 0)
        {
            return;
        }
        (GameConfigChange change, string current) = _configWatch.Poll(
            _minimapContextSignature ?? _minimapContextKey, (int)area.Width, (int)area.Height);
        if (change == GameConfigChange.LectureRatee)
        {
            // Réécrit en partie mais illisible (verrou ou fichier encore partiel) : on GARDE la géométrie.
            // (Log unique par épisode : chaque réessai relit le contexte.)
            if (!_configReadFailLogged)
            {
                App.LogError("Overlay.FollowGameConfig", new InvalidOperationException(
                    "game.cfg réécrit en partie mais illisible pour l'instant (verrouillé ou écriture en cours) : géométrie gardée, nouvel essai à chaque tick"));
            }
            _configReadFailLogged = true;
            return;
        }
        if (change == GameConfigChange.Inchange)
        {
            return;
        }
        _configReadFailLogged = false;
        if (change == GameConfigChange.MemeContexte)
        {
            // Réécriture à l'identique : seulement tracée.
            App.LogError("Overlay.FollowGameConfig", new InvalidOperationException(
                $"game.cfg réécrit en partie — même contexte {current} : rien à faire"));
            return;
        }
        string? previous = _minimapContextSignature ?? _minimapContextKey;
        ResolveMinimapGeometry();
        MinimapCalibration? existing = _minimapContextKey is null
            ? null : SettingsService.GetMinimapCalibration(_minimapContextKey);
        GameConfigFollowAction action = GameConfigWatch.Decide(change, existing);
        RestartMinimapCalibration();
        if (action == GameConfigFollowAction.Recalculer)
        {
            _calibDone = true;              // déjà recalé : la détection ne se relance pas
        }
        _calibNotBefore = DateTime.Now + CalibrationSettleDelay;
        string msg = $"game.cfg ou PersistedSettings.json réécrit en partie — contexte {previous ?? "?"} → {_minimapContextSignature ?? _minimapContextKey ?? "?"} ; "
                   + $"géométrie recalculée ({(_minimapGeometry.IsKnown ? $"carte {_minimapGeometry.Size.ToString("0.#", CultureInfo.InvariantCulture)} DIP" : "INCONNUE, calques masqués")}) ; "
                   + (action == GameConfigFollowAction.RecalculerEtDetecter ? "détection relancée (contexte non tranché)" : $"pas de détection (contexte déjà « {existing!.Status} »)");
        App.LogError("Overlay.FollowGameConfig", new InvalidOperationException(msg));
    }

    /// <summary>
    /// Repart de zéro sur une détection : compteurs remis à zéro, nouvelle génération, bandeau et cadre
    /// de calibration masqués, ajustement en cours abandonné.
    /// </summary>
    private void RestartMinimapCalibration()
    {
        _calibGeneration++;
        _calibDone = false;
        _calibAttempts = 0;
        _calibFailed = 0;
        _calibLastAttempt = DateTime.MinValue;
        _calibNotBefore = DateTime.MinValue;
        _calibDeferred = false;
        _calibKey = null;
        _calibManual = false;
        _layerOffsetDraft = null;           // un ajustement en cours a changé de géométrie
        _adjustingTimersOnly = false;
        MinimapCalibBanner.Visibility = Visibility.Collapsed;
        MinimapCalibOutline.Visibility = Visibility.Collapsed;
    }

    /// <summary>Place l'overlay path minimap sur la minimap (mêmes coordonnées Canvas que la bande des graphes).</summary>
    private void PositionPathMinimap()
    {
        MinimapGeometry m = CurrentMinimapGeometry();
        Canvas.SetLeft(PathMinimapPanel, m.Left);
        Canvas.SetTop(PathMinimapPanel, m.Top);
        if (Math.Abs(PathMinimapCanvas.Width - m.Size) > 1)
        {
            PathMinimapCanvas.Width = m.Size;
            PathMinimapCanvas.Height = m.Size;
            _pathMinimapLoaded = false;
        }
    }

    /// <summary>Ancre la liste web-path au-dessus de la minimap (déplaçable, persisté une fois déplacé).</summary>
    private void PositionPathListPanel()
    {
        if (SettingsService.PathListPanelMoved)
        {
            return;
        }
        MinimapGeometry m = CurrentMinimapGeometry();
        if (m.Size <= 0)
        {
            return;
        }
        PathListPanel.UpdateLayout();
        double w = PathListPanel.ActualWidth, h = PathListPanel.ActualHeight;
        if (w <= 0 || h <= 0)
        {
            // Panel encore à taille nulle : une seule entrée de log, l'ancrage est abandonné pour ce tick.
            if (!_pathListZeroSizeLogged)
            {
                _pathListZeroSizeLogged = true;
                App.LogError("Overlay.PositionPathListPanel", new InvalidOperationException(
                    $"PathListPanel visible mais de taille nulle ({w}×{h}) — {PathListItemsPanel.Children.Count} ligne(s) de contenu. "
                    + "L'ancrage est abandonné pour ce tick."));
            }
            return;
        }
        (double Left, double Top) p = MinimapGeometryService.AnchorPanelAbove(
            m, w, h, PathListGap, ActualWidth, ActualHeight);
        Canvas.SetLeft(PathListPanel, p.Left);
        Canvas.SetTop(PathListPanel, p.Top);
    }

    /// <summary>Visibilité du calque : visible s'il y a quelque chose à y montrer (ou un debug ouvert).</summary>
    private void UpdateInhibLayer()
    {
        OverlayConfig cfg = DisplayConfig;
        if (!cfg.ShowInhibTimers && !cfg.ShowNexusTurretTimers && !_minimapDebug && !TimerBannerOpen)
        {
            InhibTimerPanel.Visibility = Visibility.Collapsed;
            return;
        }
        if (!TimerLayerGeometry().IsKnown)
        {
            InhibTimerPanel.Visibility = Visibility.Collapsed;      // géométrie inconnue : rien de faux affiché
            if (_minimapDebug)
            {
                UpdateMinimapDebugInfo();
            }
            return;
        }
        InhibTimerPanel.Visibility = Visibility.Visible;
        PositionInhibLayer();
        UpdateInhibTimers();
        if (_minimapDebug)
        {
            UpdateMinimapDebugInfo();
        }
    }

    /// <summary>Mise à jour du bloc diagnostic (debug overlay) : géométrie, offset, coords structures.</summary>
    private void UpdateMinimapDebugInfo()
    {
        MinimapGeometry g = TimerLayerGeometry();
        (double ow, double oh) = OverlaySize();
        Matrix? dpiMatrix = _hwndSource?.CompositionTarget?.TransformToDevice;
        Rect area = MinimapArea();
        string? contextKey = MinimapGeometryService.CurrentCalibrationKey(area.Width, area.Height);
        string? calibStatus = contextKey is null ? null : SettingsService.GetMinimapCalibration(contextKey)?.Status;
        MinimapDebugText.Text = MinimapOverlayDebug.Describe(
            contextKey, calibStatus, g, ow, oh,
            dpiMatrix?.M11 ?? 1, dpiMatrix?.M22 ?? 1,
            LiveGameService.GetLocalPlayerTeam(), CurrentLayerOffset(),
            key => ResolveStructure(key, CampPositionService.InhibitorOverlayPositions),
            StructureMeasurementStatus());
        MinimapDebugPanel.Visibility = Visibility.Visible;
        MinimapDebugPanel.UpdateLayout();
        if (!g.IsKnown)
        {
            // Géométrie inconnue : repli sur un carré d'une demi-hauteur calé en bas à droite de la zone minimap.
            double half = 0.5 * area.Height;
            g = new MinimapGeometry(half, area.Right - half, area.Bottom - half, false);
        }
        double panelWidth = MinimapDebugPanel.ActualWidth, panelHeight = MinimapDebugPanel.ActualHeight;
        // Le panel se range du côté de la minimap tourné vers le centre de l'écran.
        double left = g.Left + g.Size / 2 > ow / 2
            ? g.Left - panelWidth - StatsLabelFontSize
            : g.Left + g.Size + StatsLabelFontSize;
        Canvas.SetLeft(MinimapDebugPanel, Math.Clamp(left, 0, Math.Max(0, ow - panelWidth)));
        Canvas.SetTop(MinimapDebugPanel, Math.Clamp(g.Top, 0, Math.Max(0, oh - panelHeight)));
    }

    /// <summary>Place le calque sur la géométrie du calque minimap comme tout ce qui le suit.</summary>
    private void PositionInhibLayer()
    {
        MinimapGeometry g = TimerLayerGeometry();
        Canvas.SetLeft(InhibTimerPanel, g.Left);
        Canvas.SetTop(InhibTimerPanel, g.Top);
        if (Math.Abs(InhibTimerCanvas.Width - g.Size) > 1)
        {
            InhibTimerCanvas.Width = g.Size;
            InhibTimerCanvas.Height = g.Size;
        }
    }

    /// <summary>
    /// Compte à rebours des structures mortes (et, en debug, placement de chaque structure suivie).
    /// Fond du timer = couleur de la team de la structure tombée. En mode debug ou pendant un ajustement :
    /// toutes les structures sont affichées, les vivantes avec un compte à rebours fictif,
    /// et une croix marque le centre calculé en debug.
    /// </summary>
    private void UpdateInhibTimers()
    {
        double size = InhibTimerCanvas.Width > 0 ? InhibTimerCanvas.Width : 150;
        double gameTime = LiveGameService.GetGameTime();
        InhibTimerCanvas.Children.Clear();
        _minimapTimerInk.Clear();
        OverlayConfig cfg = DisplayConfig;
        bool haveTimers = cfg.ShowInhibTimers || _minimapDebug || TimerBannerOpen;
        List<LiveGameService.DownedInhib> downed = haveTimers ? LiveGameService.GetDownedInhibitors() : [];
        bool hideGhosts = !TimerBannerOpen && _structureSession.HidesGhosts(gameTime);
        if (_minimapDebug && hideGhosts)
        {
            DrawMinimapDebugFrame(size);  // fantômes masqués : seul le cadre en debug
        }
        else if (_minimapDebug || TimerBannerOpen)
        {
            double fictif = gameTime + 300;
            downed = CampPositionService.InhibitorOverlayPositions.Keys
                .Select(k => downed.FirstOrDefault(d => d.Key == k) ?? DebugStandingInhib(k, fictif))
                .ToList();
            if (_minimapDebug)
            {
                DrawMinimapDebugFrame(size);  // cadre canvas de la zone (config proposée si calibrée)
            }
        }
        MinimapLayerOffset? offset = CurrentLayerOffset();
        MinimapTimerScales tailles = SettingsService.MinimapTimerScales;
        MinimapTimerColors couleurs = SettingsService.MinimapTimerColors;
        foreach (LiveGameService.DownedInhib d in downed)
        {
            if (ResolveStructure(d.Key, CampPositionService.InhibitorOverlayPositions) is not { } pos)
            {
                continue;   // structure inconnue : pas de marque fantôme au point (0, 0)
            }
            (double x, double y) = StructurePositions.Center(pos, size, offset);
            double rem = d.RespawnAt - gameTime;
            DrawCountdown(x, y,
                MinimapTimerStyle.Countdown(rem),
                MinimapTimerStyle.Fill(d.Team, LiveGameService.GetLocalPlayerTeam(), rem, couleurs, MinimapTimerKind.Inhibitor),
                MinimapTimerStyle.FontSize(size, tailles.Inhib(d.Team)));
            if (_minimapDebug && !hideGhosts)
            {
                DrawDebugCross(x, y);
            }
        }
        DrawNexusTurretTimers(size, gameTime, offset, hideGhosts, cfg, tailles, couleurs);
    }

    /// <summary>Timers des tourelles du nexus + debug : la même emprise que les fantômes d'inhib.</summary>
    private void DrawNexusTurretTimers(double size, double gameTime, MinimapLayerOffset? offset,
                                       bool mesureEnCours, OverlayConfig config, MinimapTimerScales tailles,
                                       MinimapTimerColors couleurs)
    {
        bool ghosts = _minimapDebug && !mesureEnCours || TimerBannerOpen && config.ShowNexusTurretTimers;
        if (!config.ShowNexusTurretTimers && !_minimapDebug)
        {
            return;
        }
        List<DownedStructure> tombees = LiveGameService.GetDownedNexusTurrets();
        if (ghosts)
        {
            double fictif = gameTime + 180;   // compte à rebours fictif des tourelles encore debout
            tombees = CampPositionService.NexusTurretVectors.Keys
                .Select(k => tombees.Any(t => t.Key == k) ? tombees.First(t => t.Key == k)
                                                           : new DownedStructure(k, fictif))
                .ToList();
        }
        string localPlayerTeam = LiveGameService.GetLocalPlayerTeam();
        if (NexusTurretFont(size,
                MinimapTimerStyle.FontSize(size, tailles.Inhib("ORDER")),
                MinimapTimerStyle.FontSize(size, tailles.Inhib("CHAOS")),
                offset) is not { } police)
        {
            return;   // bases des nexus non résolues : pas de taille de police
        }
        foreach (DownedStructure t in tombees)
        {
            if (ResolveStructure(CampPositionService.NexusOf(t.Key),
                                 CampPositionService.NexusOverlayPositions) is not { } nexus)
            {
                continue;
            }
            if (StructurePositions.NexusTurret(t.Key, _ => nexus) is not { } position)
            {
                continue;   // tourelle non lisible (repère invalide) : pas de fantôme au point (0, 0)
            }
            (double x, double y) = StructurePositions.Center(position, size, offset);
            double rem = t.RespawnAt - gameTime;
            DrawCountdown(x, y,
                MinimapTimerStyle.Countdown(rem),
                MinimapTimerStyle.Fill(t.Team, localPlayerTeam, rem, couleurs, MinimapTimerKind.NexusTurret),
                MinimapTimerStyle.ScaledNexusTurretFontSize(police, tailles.NexusTurret(t.Team)));
            if (_minimapDebug && !mesureEnCours)
            {
                DrawDebugCross(x, y);
            }
        }
    }
    #endregion
}
