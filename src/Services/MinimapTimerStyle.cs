/*
 * Computes the colour, font size and scale of minimap countdown labels for inhibitors and nexus
 * turrets. Fill colours a label gold once its shown time reaches 30 seconds, otherwise from the
 * optional per-side palette or by ally/enemy team. Font size grows with the map side and a clamped
 * user scale. NexusTurretFontSize measures label boxes with WPF text geometry and lowers one
 * shared font until the P5 and P4 labels of both bases overlap neither each other nor the
 * inhibitor labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Logiciel_Assistant_LOL.Services;

public static class MinimapTimerStyle
{
    /// <summary>
    /// At scale 1.0 a 512 px side gives 512 × 0.0426 ≈ 21.8 px, or ≈ 16.4 px at scale 0.75.
    /// </summary>
    public const double FontRatio = 0.0426;       // taille de police des timers inhibiteur
    public const double MinFontSize = 6.0;
    public const double ScaleMin = 0.75, ScaleMax = 1.25;
    public const double ScaleDefault = 1.0;
    public const double ImminentSeconds = 30.0;
    public const double NexusTurretScaleMin = 0.75;
    public const double NexusTurretScaleMax = 1.0;
    public const double NexusTurretFontStep = 0.25;
    public const double LabelGap = 1.0;
    public static readonly double[] ScaleChoices = { 0.75, 1.0, 1.25 };

    public static readonly Color AllyBlue = Color.FromRgb(0x00, 0x99, 0xFF);
    public static readonly Color EnemyRed = Color.FromRgb(0xFF, 0x28, 0x28);
    public static readonly Color Imminent = Color.FromRgb(0xFF, 0xD7, 0x00);
    public static readonly Color OrderDefault = AllyBlue;
    public static readonly Color ChaosDefault = EnemyRed;

    /// <summary>Couleur du chrono à `secondsLeft` d'affichage. Imminent → OR,
    /// sinon couleur du bâtiment par camp si BySide, à défaut couleur d'équipe comparée à localTeam.</summary>
    public static Color Fill(string? ownerTeam, string localTeam, double secondsLeft,
                             MinimapTimerColors colors, MinimapTimerKind kind)
    {
        if (IsImminent(secondsLeft)) return Imminent;
        // SideColor is null when the palette is off or the owner is neither ORDER nor CHAOS, so
        // those cases fall back to the team comparison.
        return colors.SideColor(kind, ownerTeam) ?? Fill(ownerTeam, localTeam, secondsLeft);
    }

    // L'état imminent gagne partout, identique au chemin sans palette.
    private static bool IsImminent(double secondsLeft)
        => Math.Floor(Math.Max(0, secondsLeft)) <= ImminentSeconds;

    /// <summary>
    /// NaN, infinity and non-positive values give 1.0. Others are held to 0.75–1.25, so 2.0 gives
    /// 1.25 and 0.5 gives 0.75.
    /// </summary>
    public static double ClampScale(double scale)
        => double.IsNaN(scale) || double.IsInfinity(scale) || scale <= 0 ? ScaleDefault
                                                                         : Math.Clamp(scale, ScaleMin, ScaleMax);

    public static double FontSize(double side, double scale)
        => Math.Max(MinFontSize, side * FontRatio * ClampScale(scale));

    public static readonly double[] NexusTurretScaleChoices = { 0.75, 0.875, 1.0 };

    /// <summary>
    /// Same as ClampScale but capped at ScaleDefault, so a nexus turret scale of 1.25 reads as 1.0.
    /// </summary>
    public static double ClampNexusTurretScale(double scale)
        => double.IsNaN(scale) || double.IsInfinity(scale) || scale <= 0 ? ScaleDefault
                                                                         : Math.Clamp(scale, ScaleMin, ScaleDefault);

    public static double ScaledNexusTurretFontSize(double commonFont, double scale)
        => Math.Max(MinFontSize, commonFont * ClampNexusTurretScale(scale));

    public static Color Fill(string? ownerTeam, string localTeam, double secondsLeft)
    {
        if (IsImminent(secondsLeft)) return Imminent;
        bool localKnown = localTeam == "ORDER" || localTeam == "CHAOS";
        // If the local team is unknown, ORDER counts as ally. If it is known, a null or unknown
        // owner never equals it and is drawn as enemy.
        bool isAlly = localKnown ? ownerTeam == localTeam : ownerTeam == "ORDER";
        return isAlly ? AllyBlue : EnemyRed;
    }

    /// <summary>Taille commune des chronos tourelles Nexus : les deux bases sont testées
    /// ensemble, 0,25 px par essai, jusqu'à 6.</summary>
    public static double NexusTurretFontSize(NexusTurretLayoutKey key)
    {
        // Each base's inhibitor labels are measured at that base's own inhibitor font, which the
        // loop below never changes.
        var commonBases = new[]
        {
            (key.Order, LabelMetrics(key.FontSize, key.PixelsPerDip)),
            (key.Chaos, LabelMetrics(key.ChaosInhibFontSize, key.PixelsPerDip)),
        };
        // The three inhibitor boxes per base are inflated by 1 px on each side, so turret labels
        // must keep that gap from them.
        var bases = commonBases.Select(x => (x.Item1, new[]
        {
            Marge(x.Item2.BoxAt(x.Item1.Top, key.Side)),
            Marge(x.Item2.BoxAt(x.Item1.Mid, key.Side)),
            Marge(x.Item2.BoxAt(x.Item1.Bot, key.Side)),
        })).ToList();
        // Starts from the smaller of the two inhibitor fonts and steps down by 0.25 px, for
        // example 21.8, 21.55 and so on. The first size where both bases fit wins; if none down to
        // 6 fits, 6 is returned.
        for (double police = Math.Min(key.FontSize, key.ChaosInhibFontSize); police >= MinFontSize;
             police -= NexusTurretFontStep)
        {
            if (PoliceSatisfait(bases, key.Side, police, key.PixelsPerDip)) return police;
        }
        return MinFontSize;
    }

    private static bool PoliceSatisfait(
        IReadOnlyList<(NexusBaseLayout Layout, Rect[] BoxBase)> bases,
        double side, double police, double pixelsPerDip)
    {
        var metrics = LabelMetrics(police, pixelsPerDip);
        foreach (var (layout, boxBase) in bases)
        {
            var p5 = metrics.BoxAt(layout.P5, side);
            var p4 = metrics.BoxAt(layout.P4, side);
            // Fails if the 1 px-inflated P5 box touches P4, or if either box touches an inhibitor
            // box.
            if (Marge(p5).IntersectsWith(p4) || boxBase.Any(box => box.IntersectsWith(p5) || box.IntersectsWith(p4)))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Rect is a value type, so Inflate alters only this copy and the caller's rect is unchanged.
    /// </summary>
    private static Rect Marge(Rect r) { r.Inflate(1, 1); return r; }

    public static TimerLabelMetrics LabelMetrics(double fontSize, double pixelsPerDip)
    {
        var typo = new Typeface(new FontFamily("Segoe UI"),
            FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
        FormattedText Texte(string t) => new(t, System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, typo, fontSize, Brushes.White, pixelsPerDip);

        // Width and height come from "0:00". The bound is the union of the inked glyph outlines of
        // 0:00 through 9:99, which covers the widest digit.
        var exemple = Texte("0:00");
        Rect bound = Rect.Empty;
        for (int s = 0; s <= 9; s++)
            bound.Union(Texte($"{s}:{s}{s}").BuildGeometry(new Point(0, 0)).Bounds);
        // Half of max(1.2, 16 % of the font) is added on every side: 1.6 px at font 20, and 0.6 px
        // at font 6.
        double pad = Math.Max(1.2, fontSize * 0.16) / 2.0;
        bound.Inflate(pad, pad);
        return new TimerLabelMetrics(exemple.Width, exemple.Height, bound);
    }

    public static string Countdown(double secondsLeft)
    {
        // Clamps negatives to 0 and truncates, so 125.7 s shows as "2:05".
        int total = (int)Math.Max(0, secondsLeft);
        return $"{total / 60}:{total % 60:D2}";
    }
}

/// <summary>Timer colors per owning side for inhibitors and nexus turrets.
/// With <see cref="BySide"/> false, the color is derived from the team.</summary>
public readonly record struct MinimapTimerColors(
    bool BySide, Color InhibOrder, Color InhibChaos, Color NexusTurretOrder, Color NexusTurretChaos)
{
    /// <summary>
    /// The palette is off by default, so colours come from the team comparison.
    /// </summary>
    public static MinimapTimerColors Default => new(false, MinimapTimerStyle.OrderDefault,
        MinimapTimerStyle.ChaosDefault, MinimapTimerStyle.OrderDefault, MinimapTimerStyle.ChaosDefault);

    /// <summary>By-side color for a building, or null when BySide is off or the side is unknown.</summary>
    public Color? SideColor(MinimapTimerKind kind, string? ownerTeam)
    {
        if (!BySide) return null;
        return (kind, ownerTeam) switch
        {
            (MinimapTimerKind.Inhibitor, "ORDER") => InhibOrder,
            (MinimapTimerKind.Inhibitor, "CHAOS") => InhibChaos,
            (MinimapTimerKind.NexusTurret, "ORDER") => NexusTurretOrder,
            (MinimapTimerKind.NexusTurret, "CHAOS") => NexusTurretChaos,
            _ => null,
        };
    }
}

/// <summary>Timer scale per building kind and owning side, clamped when read.</summary>
public readonly record struct MinimapTimerScales(double InhibOrder, double InhibChaos,
                                                 double NexusTurretOrder, double NexusTurretChaos)
{
    public static MinimapTimerScales Default =>
        new(MinimapTimerStyle.ScaleDefault, MinimapTimerStyle.ScaleDefault,
            MinimapTimerStyle.ScaleDefault, MinimapTimerStyle.ScaleDefault);

    /// <summary>
    /// Any owner other than "CHAOS", including null, reads the ORDER scale.
    /// </summary>
    public double Inhib(string? ownerTeam) => MinimapTimerStyle.ClampScale(
        ownerTeam == "CHAOS" ? InhibChaos : InhibOrder);

    public double NexusTurret(string? ownerTeam) => MinimapTimerStyle.ClampNexusTurretScale(
        ownerTeam == "CHAOS" ? NexusTurretChaos : NexusTurretOrder);
}
