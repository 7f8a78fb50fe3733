using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Lit les icônes des inhibiteurs et des nexus sur une capture du carré de la mini-carte : autour de la
/// position attendue de chaque structure (à <see cref="StructurePositions.SearchRadius"/> du côté près),
/// la tache de couleur d'équipe (bleu ou rouge saturé) la plus ronde et la plus proche.
/// </summary>
public static class StructureIconDetector
{
    /// <summary>Diamètre minimal d'une icône, en fraction du côté du carré.</summary>
    internal const double MinIconRatio = 0.02;

    /// <summary>Copie en niveaux de gris d'une image BGR, BGRA ou déjà grise ; à libérer par l'appelant.</summary>
    public static Mat ToGray(Mat image)
    {
        var gray = new Mat();
        switch (image.Channels())
        {
            case 4: Cv2.CvtColor(image, gray, ColorConversionCodes.BGRA2GRAY); break;
            case 3: Cv2.CvtColor(image, gray, ColorConversionCodes.BGR2GRAY); break;
            default: image.CopyTo(gray); break;
        }
        return gray;
    }

    /// <summary>
    /// Une observation par inhibiteur et par nexus (clés de <see cref="CampPositionService"/>), en fractions
    /// du côté de <paramref name="map"/> (le carré de la mini-carte, BGR) ; null pour une structure non lue.
    /// </summary>
    public static IReadOnlyDictionary<string, StructureObservation?> Detect(Mat map)
    {
        var observations = new Dictionary<string, StructureObservation?>();
        double side = Math.Min(map.Cols, map.Rows);
        if (side <= 0) return observations;
        using var mask = TeamColourMask(map);
        foreach (var (key, (x, y)) in CampPositionService.InhibitorOverlayPositions
                                         .Concat(CampPositionService.NexusOverlayPositions))
            observations[key] = Find(mask, x * map.Cols, y * map.Rows, StructurePositions.SearchRadius * side, map.Cols, map.Rows);
        return observations;
    }

    // Pixels bleus ou rouges saturés et lumineux : les icônes des deux équipes.
    private static Mat TeamColourMask(Mat map)
    {
        using var bgr = map.Channels() == 4 ? map.CvtColor(ColorConversionCodes.BGRA2BGR) : map.Clone();
        using var hsv = bgr.CvtColor(ColorConversionCodes.BGR2HSV);
        using var bleu = new Mat();
        using var rougeBas = new Mat();
        using var rougeHaut = new Mat();
        Cv2.InRange(hsv, new Scalar(90, 120, 120), new Scalar(130, 255, 255), bleu);
        Cv2.InRange(hsv, new Scalar(0, 120, 120), new Scalar(10, 255, 255), rougeBas);
        Cv2.InRange(hsv, new Scalar(170, 120, 120), new Scalar(180, 255, 255), rougeHaut);
        var mask = new Mat();
        Cv2.BitwiseOr(bleu, rougeBas, mask);
        Cv2.BitwiseOr(mask, rougeHaut, mask);
        return mask;
    }

    /// <summary>
    /// La meilleure tache du rayon : score = rondeur (aire de la tache, contour plus son demi-périmètre, sur l'ellipse de son cadre, ≤ 1)
    /// × proximité (1 au point attendu, 0,5 au bord du rayon).
    /// </summary>
    private static StructureObservation? Find(Mat mask, double cx, double cy, double radius, int width, int height)
    {
        var zone = new Rect((int)Math.Floor(cx - radius), (int)Math.Floor(cy - radius),
                            (int)Math.Ceiling(2 * radius) + 1, (int)Math.Ceiling(2 * radius) + 1)
                   .Intersect(new Rect(0, 0, mask.Cols, mask.Rows));
        if (zone.Width <= 0 || zone.Height <= 0) return null;
        using var window = new Mat(mask, zone).Clone();
        Cv2.FindContours(window, out Point[][] contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
        double minDiameter = MinIconRatio * Math.Min(width, height);
        StructureObservation? best = null;
        foreach (var contour in contours)
        {
            Rect box = Cv2.BoundingRect(contour);
            if (box.Width < minDiameter || box.Height < minDiameter) continue;
            Moments m = Cv2.Moments(contour);
            if (m.M00 <= 0) continue;
            double x = zone.X + m.M10 / m.M00, y = zone.Y + m.M01 / m.M00;
            double distance = Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
            if (distance > radius) continue;
            double rondeur = Math.Min(1, (m.M00 + Cv2.ArcLength(contour, true) / 2) / (Math.PI / 4 * box.Width * box.Height));
            double score = rondeur * (1 - 0.5 * distance / radius);
            if (best is not { } b || score > b.Score)
                best = new StructureObservation((x + 0.5) / width, (y + 0.5) / height, score);
        }
        return best;
    }
}
