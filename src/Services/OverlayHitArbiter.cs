using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Arbitre du click-through de l'overlay (repère fenêtre, DIP) : qui reçoit un clic, le jeu ou l'overlay.
/// </summary>
public static class OverlayHitArbiter
{
    /// <summary>Vrai si le point tombe sur une cible qui ne doit pas activer l'overlay (le jeu garde le focus).</summary>
    public static bool KeepsGameActive(Point p, IEnumerable<Rect> noActivate)
        => noActivate.Any(r => r.Contains(p));

    public static bool ShouldClickThrough(Point p, MinimapGeometry minimapFrameZone, Rect? calibOutline,
                                          IEnumerable<Rect> interactive, IEnumerable<Rect> weakPassThrough)
        => Decide(p.X, p.Y, minimapFrameZone, calibOutline is Rect o ? Box(o) : null,
                  interactive.Select(Box), weakPassThrough.Select(Box));

    private static (double Left, double Top, double Width, double Height) Box(Rect r) => (r.Left, r.Top, r.Width, r.Height);

    /// <summary>
    /// Dans l'ordre : la minimap (ou le contour de calibration) va toujours au jeu ; un élément interactif reste
    /// à WPF ; une zone « faible » (décor, corps du panneau de build, encre des timers) part au jeu ; sinon WPF décide.
    /// </summary>
    internal static bool Decide(double x, double y, MinimapGeometry minimapFrameZone,
                                (double Left, double Top, double Width, double Height)? calibOutline,
                                IEnumerable<(double Left, double Top, double Width, double Height)> interactive,
                                IEnumerable<(double Left, double Top, double Width, double Height)> weakPassThrough)
    {
        if (minimapFrameZone.Size > 0 && minimapFrameZone.Contains(x, y)) return true;
        if (calibOutline is { } outline && Inside(outline, x, y)) return true;
        if (interactive.Any(r => Inside(r, x, y))) return false;
        return weakPassThrough.Any(r => Inside(r, x, y));
    }

    private static bool Inside((double Left, double Top, double Width, double Height) r, double x, double y)
        => x >= r.Left && x <= r.Left + r.Width && y >= r.Top && y <= r.Top + r.Height;
}
