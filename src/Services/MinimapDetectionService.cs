using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using OpenCvSharp;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Calibrage automatique de la mini-carte par capture d'écran : le cadre carré ancré dans le coin bas de la
/// zone de jeu (à droite, à gauche si FlipMiniMap), confronté à la loi de taille, est proposé à l'utilisateur
/// (bandeau Confirmer / Ajuster / Refuser). Après trois échecs, l'overlay demande une proposition manuelle.
/// Le candidat proposé est en DIP, relatif à la zone de jeu ; la clé est celle du contexte (game.cfg).
/// </summary>
public static class MinimapDetectionService
{
    /// <summary>Drapeau distant qui coupe la détection.</summary>
    public const string FeatureFlag = "minimap_detection_enabled";

    /// <summary>Écart toléré entre un contour et le coin de la zone, en fraction de sa hauteur.</summary>
    internal const double AnchorTolerance = 0.01;

    private const string LogSource = "MinimapDetectionService";

    /// <summary>Une proposition à montrer : clé du contexte et cadre candidat.</summary>
    public static event Action<string, MinimapCandidate>? CalibrationProposed;

    /// <summary>Vrai quand les tentatives peuvent s'arrêter.</summary>
    public static bool IsSettled(CalibrationOutcome outcome)
        => outcome is CalibrationOutcome.Proposed or CalibrationOutcome.AlreadySettled or CalibrationOutcome.SettingsDisagree;

    /// <summary>Vrai pour un échec qui compte vers la proposition manuelle.</summary>
    public static bool CountsAsFailedAttempt(CalibrationOutcome outcome)
        => outcome is CalibrationOutcome.NotMeasured or CalibrationOutcome.NotProposed or CalibrationOutcome.HudUnreadable;

    /// <summary>
    /// Une tentative : contexte, capture, cadre, loi, puis proposition. Seules la capture et l'analyse quittent le
    /// thread appelant (les réglages restent lus et écrits par l'UI) ; <paramref name="zoneProvider"/> relit la zone
    /// du jeu au moment de la capture.
    /// </summary>
    public static async Task<CalibrationOutcome> EnsureCalibratedAsync(GameArea? zone, Func<GameArea?> zoneProvider)
    {
        if (!FeatureFlagService.IsEnabled(FeatureFlag))
            return Sortie(CalibrationOutcome.NotProposed, $"détection coupée à distance ({FeatureFlag})");
        if (zone is not GameArea area)
            return Sortie(CalibrationOutcome.NoGameWindow, "aucune fenêtre de jeu lisible sur l'écran principal");
        if (ReadContext(area) is not { } context)
            return Sortie(CalibrationOutcome.NoGameConfig, "game.cfg introuvable");
        if (SettledStatus(context.Key) is { } status)
            return Sortie(CalibrationOutcome.AlreadySettled, $"{context.Key} déjà « {status} »");
        if (context.Hud is not HudSettings hud)
            return Sortie(CalibrationOutcome.HudUnreadable, context.Key + " : [HUD] de game.cfg illisible");
        if (context.Disagree)
            return Sortie(CalibrationOutcome.SettingsDisagree,
                          context.Key + " : game.cfg et PersistedSettings.json divergent sur la mini-carte, aucune mesure tant qu'ils ne concordent pas");

        var (frame, rejections, echec) = await Task.Run(() => Measure(area, zoneProvider, hud.FlipMiniMap));
        if (echec is not null)
            return Sortie(CalibrationOutcome.NotMeasured, $"{context.Key} : {echec}");
        if (frame is not MinimapCandidate px)
            return Sortie(CalibrationOutcome.NotMeasured, $"{context.Key} : aucun cadre — {rejections.Resume()}");

        int? law = MinimapSizeLaw.FrameSide(area.Width, area.Height, hud.MinimapScale);
        if (MinimapSizeLaw.Compare(law, px.Side) == SizeLawVerdict.Desaccord)
            return Sortie(CalibrationOutcome.NotProposed,
                          $"{context.Key} : cadre de {px.Side} px en DÉSACCORD avec la loi ({law} px, tolérance {MinimapSizeLaw.TolerancePx} px), la loi reste appliquée — {rejections.Resume()}");

        MinimapCandidate candidate = InDip(area, px.Side, hud.FlipMiniMap);
        Propose(context.Key, candidate, hud.MinimapScale, "Auto");
        return Sortie(CalibrationOutcome.Proposed,
                      $"{context.Key} : cadre de {px.Side} px ({candidate.Side} DIP) PROPOSÉ, loi {(law is null ? "inconnue" : law + " px")} — {rejections.Resume()}");
    }

    // Capture de l'écran principal, découpe de la zone de jeu relue, recherche du cadre ; la cause d'un échec sinon.
    private static (MinimapCandidate? Frame, SquareRejections Rejections, string? Echec) Measure(
        GameArea area, Func<GameArea?> zoneProvider, bool flip)
    {
        try
        {
            using Mat screen = SpellDetectionService.CaptureScreen();
            if (zoneProvider() is not GameArea now || now.Width != area.Width || now.Height != area.Height)
                return (null, default, "la zone de jeu a changé pendant la capture");
            var clip = new Rect(now.Left, now.Top, now.Width, now.Height);
            if (clip != clip.Intersect(new Rect(0, 0, screen.Cols, screen.Rows)))
                return (null, default, "zone de jeu hors de l'écran capturé");
            using var roi = new Mat(screen, clip);
            var (frame, rejections) = DetectSquare(roi, flip);
            return (frame, rejections, null);
        }
        catch (Exception ex)
        {
            return (null, default, $"capture ou analyse impossible ({ex.GetType().Name} : {ex.Message})");
        }
    }

    /// <summary>
    /// Proposition manuelle après des échecs : le cadre de la formule de taille, ancré dans le coin, à ajuster
    /// par l'utilisateur. Seulement hors contexte prouvé : sinon la loi de taille reste appliquée.
    /// </summary>
    public static CalibrationOutcome ProposeManualCalibration(GameArea? zone, int failedAttempts)
    {
        if (!FeatureFlagService.IsEnabled(FeatureFlag))
            return Sortie(CalibrationOutcome.NotProposed, $"calibrage manuel non proposé : détection coupée à distance ({FeatureFlag})");
        if (zone is not GameArea area)
            return Sortie(CalibrationOutcome.NoGameWindow, "calibrage manuel non proposé : aucune fenêtre de jeu");
        if (ReadContext(area) is not { } context)
            return Sortie(CalibrationOutcome.NoGameConfig, "calibrage manuel non proposé : game.cfg introuvable");
        if (context.Hud is HudSettings known && MinimapSizeLaw.FrameSide(area.Width, area.Height, known.MinimapScale) is not null)
            return Sortie(CalibrationOutcome.NotProposed, context.Key + " : contexte prouvé, pas de calibrage manuel — la loi de taille reste appliquée");
        if (SettledStatus(context.Key) is { } status)
            return Sortie(CalibrationOutcome.AlreadySettled, $"{context.Key} déjà « {status} »");

        double ms = context.Hud?.MinimapScale ?? MinimapGeometryService.UnreadableConfigMinimapScale;
        MinimapCandidate candidate = InDip(area, MinimapSizeLaw.Formula(area.Height, ms), context.Hud?.FlipMiniMap ?? false);
        Propose(context.Key, candidate, ms, "Manual");
        Log($"CALIBRAGE MANUEL PROPOSÉ après {failedAttempts} échec(s) — {context.Key} : cadre de départ {candidate.Side} DIP (formule, ms {ms.ToString("0.00", CultureInfo.InvariantCulture)})");
        return CalibrationOutcome.Proposed;
    }

    /// <summary>Journal d'apprentissage des verdicts manuels : la mesure et le verdict ensemble.</summary>
    public static void LogManualVerdict(string key, MinimapCalibration calibration, MinimapLayerOffset? offset)
    {
        try
        {
            string calque = offset is null
                ? "calque non ajusté"
                : string.Create(CultureInfo.InvariantCulture, $"calque dx {offset.Dx:0.####} dy {offset.Dy:0.####} échelle {offset.Scale:0.###}");
            string ligne = string.Create(CultureInfo.InvariantCulture,
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {key} {calibration.Status} : cadre {calibration.Side} DIP en ({calibration.Left},{calibration.Top}), " +
                $"proposé {calibration.InitialSide} DIP, ms {calibration.MinimapScale:0.00} ; {calque}");
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SyvaRex");
            Directory.CreateDirectory(dir);
            File.AppendAllLines(Path.Combine(dir, "minimap-manual.log"), [ligne]);
        }
        catch (Exception ex)
        {
            App.LogError(LogSource + ".LogManualVerdict", ex);
        }
    }

    /// <summary>
    /// Après une confirmation : la mesure enregistrée est-elle bien celle que l'overlay va dessiner
    /// (présente, collée au bas de la zone de sa clé, zone pas plus haute que l'overlay) ?
    /// </summary>
    public static void CheckStoredAffinity(string key, double overlayHeight)
    {
        MinimapCalibration? cal = SettingsService.GetMinimapCalibration(key);
        int separateur = key.IndexOf('x'), fin = key.IndexOf('|');
        int? hauteur = separateur > 0 && fin > separateur
                       && int.TryParse(key.AsSpan(separateur + 1, fin - separateur - 1), NumberStyles.None, CultureInfo.InvariantCulture, out int h)
            ? h : null;
        string? anomalie = cal is not { Status: "Confirmed", Side: > 0 } ? "mesure confirmée absente des réglages"
            : hauteur is not int zone ? "clé illisible"
            : Math.Abs(cal.Top + cal.Side - zone) > 1 ? $"cadre décollé du bas de la zone ({cal.Top} + {cal.Side} ≠ {zone} DIP)"
            : overlayHeight > 0 && zone > overlayHeight + 1 ? $"zone de la clé ({zone} DIP) plus haute que l'overlay ({overlayHeight:0} DIP)"
            : null;
        Log(anomalie is null ? $"{key} : mesure confirmée cohérente avec l'overlay" : $"{key} : AFFINITÉ ROMPUE — {anomalie}");
    }

    /// <summary>
    /// Cherche le cadre dans le coin bas (gauche si <paramref name="flip"/>) de <paramref name="area"/> : le contour
    /// extérieur des longs segments droits ancré au coin, mesuré par sa hauteur depuis le bas. Un contour plus haut que large
    /// (cadre soudé au décor du dessus) n'est retenu, par sa largeur, qu'à défaut de tout autre.
    /// </summary>
    internal static (MinimapCandidate? Frame, SquareRejections Rejections) DetectSquare(Mat area, bool flip)
    {
        int w = area.Cols, h = area.Rows;
        int tol = (int)Math.Ceiling(AnchorTolerance * h);
        double min = MinimapGeometryService.MinPlausibleSizeRatio * h, max = MinimapGeometryService.MaxPlausibleSizeRatio * h;
        int cote = Math.Min(Math.Min(w, h), (int)Math.Ceiling(max) + tol + 2);
        var coin = new Rect(flip ? 0 : w - cote, h - cote, cote, cote);
        using var region = new Mat(area, coin);
        using var gray = StructureIconDetector.ToGray(region);
        using var edges = new Mat();
        using var horizontales = new Mat();
        Cv2.GaussianBlur(gray, gray, new Size(3, 3), 0);
        Cv2.Canny(gray, edges, 50, 150);
        // Seuls les segments droits assez longs restent (le liseré du cadre) : le décor du jeu s'efface.
        int longueur = Math.Max(8, (int)(min / 2));
        using (var kh = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(longueur, 1)))
            Cv2.MorphologyEx(edges, horizontales, MorphTypes.Open, kh);
        using (var kv = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(1, longueur)))
            Cv2.MorphologyEx(edges, edges, MorphTypes.Open, kv);
        Cv2.BitwiseOr(edges, horizontales, edges);
        Cv2.Dilate(edges, edges, null);   // soude les côtés du cadre à leur coin
        Cv2.FindContours(edges, out Point[][] contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

        int examines = 0, nonAncre = 0, pasCarre = 0, tropPetit = 0, tropGrand = 0, retenus = 0;
        int plusProche = 0, retenu = 0, hauteurRetenue = 0, repeche = 0, hauteurRepechee = 0;
        foreach (var contour in contours)
        {
            examines++;
            Rect b = Cv2.BoundingRect(contour);
            switch (Classify(b, cote, flip, tol, min, max))
            {
                case RectVerdict.NonAncre: nonAncre++; break;
                case RectVerdict.PasCarre:
                    pasCarre++;
                    int largeur = flip ? b.Right : cote - b.X;
                    if (largeur >= min && largeur <= max && largeur > repeche) (repeche, hauteurRepechee) = (largeur, b.Height);
                    break;
                case RectVerdict.TropPetit: tropPetit++; plusProche = Math.Max(plusProche, b.Height); break;
                case RectVerdict.TropGrand: tropGrand++; plusProche = Math.Max(plusProche, b.Height); break;
                case RectVerdict.Retenu:
                    retenus++;
                    if (cote - b.Y > retenu) (retenu, hauteurRetenue) = (cote - b.Y, b.Height);
                    break;
            }
        }
        int side = retenu > 0 ? retenu : repeche;
        var rejections = new SquareRejections(examines, nonAncre, pasCarre, tropPetit, tropGrand, plusProche, h, retenus, hauteurRetenue)
        {
            HauteurRepechee = retenu > 0 ? 0 : hauteurRepechee,
        };
        return (side > 0 ? new MinimapCandidate(flip ? 0 : w - side, h - side, side) : null, rejections);
    }

    /// <summary>
    /// Verdict d'un cadre de contour dans le carré de coin de côté <paramref name="cote"/> : ancré au coin bas
    /// (à <paramref name="tol"/> px près), pas moins large que haut, côté (hauteur depuis le bas) plausible.
    /// </summary>
    internal static RectVerdict Classify(Rect b, int cote, bool flip, int tol, double min, double max)
    {
        if (b.Width < 2 || b.Height < 2) return RectVerdict.Degenere;
        if (cote - b.Bottom > tol || (flip ? b.X : cote - b.Right) > tol) return RectVerdict.NonAncre;
        int side = cote - b.Y;
        int largeur = flip ? b.Right : cote - b.X;
        if (largeur < side - tol) return RectVerdict.PasCarre;
        if (side < min) return RectVerdict.TropPetit;
        return side > max ? RectVerdict.TropGrand : RectVerdict.Retenu;
    }

    private readonly record struct Context(string Key, HudSettings? Hud, bool Disagree);

    // Clé du contexte (la clé de repli si game.cfg est illisible) ; null sans game.cfg.
    private static Context? ReadContext(GameArea area)
    {
        string? key = MinimapGeometryService.CurrentCalibrationKey(area.WidthDip, area.HeightDip, out var lecture);
        if (lecture.Path is null) return null;
        if (key is null || lecture.Lines is null)
            return new Context(MinimapGeometryService.UnreadableConfigKey(area.WidthDip, area.HeightDip), null, false);
        HudSettings hud = MinimapGeometryService.ParseHudSettings(lecture.Lines)!.Value;
        // Seule une divergence sur la mini-carte (échelle, côté) empêche de mesurer ; GlobalScale n'y touche pas.
        bool disagree = MinimapGeometryService.ReadPersisted(lecture.Path).Hud is { } persisted
                        && PersistedSettingsService.Divergences(hud, persisted with { GlobalScale = null }).Count > 0;
        return new Context(key, hud, disagree);
    }

    // Statut d'une clé déjà tranchée par l'utilisateur (Confirmed ou Rejected), sinon null.
    private static string? SettledStatus(string key)
    {
        string? status = SettingsService.GetMinimapCalibration(key)?.Status;
        return status is "Confirmed" or "Rejected" ? status : null;
    }

    // Cadre ancré au coin, côté en px physiques ramené en DIP, relatif à la zone.
    private static MinimapCandidate InDip(GameArea area, int sidePx, bool flip)
    {
        int side = (int)Math.Round(sidePx / (area.DpiY > 0 ? area.DpiY : 1.0));
        return new MinimapCandidate(flip ? 0 : area.WidthDip - side, area.HeightDip - side, side);
    }

    private static void Propose(string key, MinimapCandidate candidate, double minimapScale, string source)
    {
        SettingsService.SaveMinimapCalibration(key, new MinimapCalibration
        {
            Side = candidate.Side,
            Left = candidate.Left,
            Top = candidate.Top,
            MinimapScale = minimapScale,
            InitialSide = candidate.Side,
            Status = "Proposed",
            MeasuredAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            Source = source,
        });
        CalibrationProposed?.Invoke(key, candidate);
    }

    private static CalibrationOutcome Sortie(CalibrationOutcome outcome, string detail)
    {
        Log($"SORTIE 4/4 — {outcome} : {detail}");
        return outcome;
    }

    private static void Log(string message)
        => App.LogError(LogSource, new InvalidOperationException(message));
}
