namespace Logiciel_Assistant_LOL.Services;

using System.Globalization;

/// <summary>
/// The size law of the minimap frame: <c>side = H × (280 + 93 × MinimapScale) / 1440</c>, applied only to the
/// display areas the measured corpus proves — over the whole MinimapScale range 0–3 where the measured points
/// span it, and only at the measured scales otherwise.
/// </summary>
public static class MinimapSizeLaw
{
    /// <summary>Reference height of the captures where the base size was measured.</summary>
    internal const int ReferenceHeightPx = 1440;

    /// <summary>Frame at MinimapScale 0 at the reference height.</summary>
    internal const int BaseAtReferencePx = 280;
    /// <summary>Frame gained per unit of MinimapScale at the reference height (280 → 373 px at 1.0).</summary>
    internal const int SlopeAtReferencePx = 93;

    /// <summary>
    /// Measured scales an area needs, from 0 up to 3, to be proven over the full MinimapScale range.
    /// </summary>
    internal const int FullRangeMinPoints = 3;

    /// <summary>Tolerance, in pixels, between a detected side and the law.</summary>
    public const int TolerancePx = 3;

    private const double Eps = 0.0005;

    /// <summary>The law's frame side, or <c>null</c> where the area and scale are not proven.</summary>
    public static int? FrameSide(int areaWidthPx, int areaHeightPx, double minimapScale)
        => IsProven(areaWidthPx, areaHeightPx, minimapScale)
            ? Formula(areaHeightPx, minimapScale)
            : null;

    internal static int Formula(int areaHeightPx, double minimapScale)
        => (int)Math.Round(
            areaHeightPx * (BaseAtReferencePx + SlopeAtReferencePx * minimapScale) / ReferenceHeightPx,
            MidpointRounding.AwayFromZero);

    public static bool IsProven(int areaWidthPx, int areaHeightPx, double minimapScale)
        => IsProven(Points, areaWidthPx, areaHeightPx, minimapScale);

    internal static bool IsProven(IReadOnlyList<Point> points, int areaWidthPx, int areaHeightPx, double minimapScale)
    {
        if (areaWidthPx <= 0 || areaHeightPx <= 0)
            return false;
        if (minimapScale < -Eps || minimapScale > MinimapGeometryService.MaxMinimapScale + Eps)
            return false;
        var scales = ContextScales(points, areaWidthPx, areaHeightPx);
        return CoversFullRange(scales) || scales.Any(s => Math.Abs(s - minimapScale) < Eps);
    }

    private static List<double> ContextScales(IReadOnlyList<Point> points, int areaWidthPx, int areaHeightPx)
        => points.Where(p => p.AreaWidthPx == areaWidthPx && p.AreaHeightPx == areaHeightPx)
                 .Select(p => p.MinimapScale)
                 .Distinct()
                 .OrderBy(s => s)
                 .ToList();

    private static bool CoversFullRange(IReadOnlyList<double> crans)
        => crans.Count >= FullRangeMinPoints && crans[0] < Eps && crans[crans.Count - 1] > MinimapGeometryService.MaxMinimapScale - Eps;

    public static bool AgreesWithFormula(int areaHeightPx, double minimapScale, double detectedSide)
        => areaHeightPx > 0 && Math.Abs(detectedSide - Formula(areaHeightPx, minimapScale)) <= TolerancePx;

    public static SizeLawVerdict Compare(int? lawSide, double detectedSide)
    {
        if (lawSide is not int side)
            return SizeLawVerdict.LoiInconnue;
        return Math.Abs(detectedSide - side) <= TolerancePx
            ? SizeLawVerdict.Concorde
            : SizeLawVerdict.Desaccord;
    }

    /// <summary>The law and the areas it covers, as text.</summary>
    public static string Coverage()
    {
        var zones = Points
            .GroupBy(p => (p.AreaWidthPx, p.AreaHeightPx))
            .OrderByDescending(g => g.Key.AreaHeightPx)
            .ThenBy(g => g.Key.AreaWidthPx)
            .Select(g =>
            {
                var scales = ContextScales(Points, g.Key.AreaWidthPx, g.Key.AreaHeightPx);
                var range = CoversFullRange(scales)
                    ? "ms 0-" + Fmt(MinimapGeometryService.MaxMinimapScale)
                    : "ms " + string.Join("/", scales.Select(Fmt)) + " seulement";
                return $"{g.Key.AreaWidthPx}x{g.Key.AreaHeightPx} : {range}";
            });
        return "cadre = H × (7/36 + 31/480 × ms), appliquée aux seules zones prouvées, toute interface — " +
               string.Join(" ; ", zones);
    }

    /// <summary>
    /// One measured point of the law: display area, MinimapScale, interface scale, measured frame side and source.
    /// </summary>
    /// <param name="GlobalScale">Interface scale of the capture (0.5 or 1.0 where recorded, 0 otherwise).</param>
    public readonly record struct Point(
        int AreaWidthPx,
        int AreaHeightPx,
        double MinimapScale,
        double GlobalScale,
        int FrameSidePx,
        string Source);

    /// <summary>The measured corpus.</summary>
    public static readonly IReadOnlyList<Point> Points =
    [
        new(2560, 1440, 0.00, 0.0, 280, "corpus 2026-10-21 09:53-09:54, 9 captures"),
        new(2560, 1440, 0.75, 0.0, 350, "corpus 2026-08-31, 2026-10-20 et 2026-10-21, 16 captures exploitables"),
        new(2560, 1440, 0.99, 0.0, 372, "corpus 2026-10-21 10:30, 10:53 et 11:23, 8 captures"),
        new(2560, 1440, 1.00, 0.0, 373, "corpus 2026-10-20 16:09-16:30, 63 captures dont 56 exploitables"),
        new(2560, 1440, 1.05, 0.0, 378, "corpus 2026-10-21 09:54, 3 captures"),
        new(2560, 1440, 1.50, 0.0, 420, "corpus 2026-10-21 09:55, 6 captures"),
        new(2560, 1440, 2.25, 0.0, 489, "corpus 2026-10-21 09:55, 3 captures"),
        new(2560, 1440, 3.00, 0.0, 559, "corpus 2026-10-21 09:55, 5 captures (contour décollé du coin, voir AnchorTolerance)"),
        new(2560, 1440, 0.99, 0.5, 372, "corpus 2026-10-22 18:07, interface 50, 3 captures"),
        new(2560, 1440, 0.99, 1.0, 372, "corpus 2026-10-22 18:07, interface 100, 3 captures"),
        new(1920, 1080, 0.00, 0.0, 210, "corpus 2026-10-21 10:31, fenêtré sans bordure et avec bordures, 12 captures"),
        new(1920, 1080, 0.75, 0.0, 262, "corpus 2026-10-21 10:32, fenêtré, 3 captures"),
        new(1920, 1080, 0.99, 0.0, 279, "corpus 2026-10-22 20:14, sans bordure, 3 captures"),
        new(1920, 1080, 0.99, 0.5, 279, "corpus 2026-10-22 20:18, sans bordure, interface 50, 2 captures"),
        new(1920, 1080, 0.99, 1.0, 279, "corpus 2026-10-22 20:19, sans bordure, interface 100, 2 captures"),
        new(1920, 1080, 1.50, 0.0, 315, "corpus 2026-10-21 10:32, fenêtré, 3 captures"),
        new(1920, 1080, 2.25, 0.0, 367, "corpus 2026-10-21 10:32, fenêtré, 3 captures"),
        new(1920, 1080, 3.00, 0.0, 420, "corpus 2026-10-21 10:33, fenêtré, 14 captures (cadre soudé au décor du dessus, voir DetectInArea)"),
        // 1280×720 and 1280×800.
        new(1280, 720, 0.00, 0.0, 140, "corpus 2026-10-22 21:34, sans bordure, 2 captures"),
        new(1280, 720, 0.99, 0.0, 186, "corpus 2026-10-22 21:35, sans bordure, 3 captures"),
        new(1280, 720, 1.50, 0.0, 210, "corpus 2026-10-22 21:34, sans bordure, 3 captures"),
        new(1280, 720, 3.00, 0.0, 280, "corpus 2026-10-22 21:35-21:37, sans bordure et fenêtré, 9 captures"),
        new(1280, 800, 1.50, 0.0, 233, "corpus 2026-10-22 21:33, sans bordure, 2 captures"),
        // 1920×1200 = 16:10.
        new(1920, 1200, 3.00, 0.0, 466, "corpus 2026-10-22 22:01, fenêtré 16:10, 2 captures"),
        new(1920, 1200, 1.05, 0.0, 315, "corpus 2026-10-22 22:21, fenêtré 16:10, 2 captures"),
        // 1920×960 = 2:1.
        new(1920, 960, 0.99, 0.0, 248, "corpus 2026-10-22 22:38, fenêtré 2:1, 4 captures"),
        new(1920, 1080, 1.05, 0.0, 283, "corpus 2026-10-22 22:25, fenêtré, 3 captures (contour magenta du mode debug sur la carte)"),
        // 2544×1353: maximised window.
        new(2544, 1353, 3.00, 0.0, 526, "corpus 2026-10-22 22:03, fenêtré agrandi, 3 captures"),
    ];

    /// <summary>Number format used by <see cref="Coverage"/>.</summary>
    internal static string Fmt(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);
}
