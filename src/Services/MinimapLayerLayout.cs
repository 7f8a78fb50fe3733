namespace Logiciel_Assistant_LOL.Services;

using System.Text.Json;
using System.Windows;

/// <summary>
/// The displaceable layer of the minimap overlays: a shift and a scale around its centre, with the date of its measure.
/// </summary>
public class MinimapLayerOffset
{
    /// <summary>Horizontal shift of the layer, as a fraction of its displayed side (0.02 = 2% to the right).</summary>
    public double Dx { get; set; }
    /// <summary>Vertical shift, as a fraction of its side, positive downwards.</summary>
    public double Dy { get; set; }
    /// <summary>Multiplicative size of the layer around its centre, bounded by <see cref="MinimapLayerLayout.ScaleMin"/>/<see cref="MinimapLayerLayout.ScaleMax"/>.</summary>
    public double Scale { get; set; } = 1.0;
    /// <summary>The date of the measure.</summary>
    public string MeasuredAt { get; set; } = "";

    /// <summary>True at the default layout (no shift, scale 1).</summary>
    public bool IsIdentity => Dx == 0 && Dy == 0 && Scale == 1.0;

    /// <summary>An independent copy.</summary>
    public MinimapLayerOffset Copy() => new()
    {
        Dx = Dx,
        Dy = Dy,
        Scale = Scale,
        MeasuredAt = MeasuredAt,
    };
}

/// <summary>
/// The bounds and the placement formula of the displaced minimap layer.
/// </summary>
public static class MinimapLayerLayout
{
    /// <summary>Largest shift of the layer in either direction, as a fraction of its side.</summary>
    public const double MaxShift = 0.1;
    /// <summary>Lower bound of the displaced layer's scale.</summary>
    public const double ScaleMin = 0.85;
    /// <summary>Upper bound of the displaced layer's scale.</summary>
    public const double ScaleMax = 1.15;
    /// <summary>One step of the scale gesture.</summary>
    public const double ScaleStep = 0.005;

    /// <summary>
    /// Bounds an offset to the allowed shift and scale; a value that is not finite falls back to no shift or scale 1.
    /// </summary>
    public static (double Dx, double Dy, double Scale) Clamp(double dx, double dy, double scale)
    {
        static double Finite(double v, double fallback) => double.IsFinite(v) ? v : fallback;

        return (Math.Clamp(Finite(dx, 0), -MaxShift, MaxShift), Math.Clamp(Finite(dy, 0), -MaxShift, MaxShift),
            Math.Clamp(Finite(scale, 1.0), ScaleMin, ScaleMax));
    }

    /// <summary>An absent layer is the detected circle itself; a present one is clamped before it is applied.</summary>
    public static (double X, double Y) Center(double px, double py, double size, MinimapLayerOffset? offset)
    {
        if (offset is null)
            return Center(px, py, size, 0, 0, 1.0);
        var (dx, dy, scale) = Clamp(offset.Dx, offset.Dy, offset.Scale);
        return Center(px, py, size, dx, dy, scale);
    }

    /// <summary>
    /// Where a normalised point falls in the circle's square once the layer is displaced: scaled around the centre,
    /// shifted, then turned into a size. At the identity the plain product is returned.
    /// </summary>
    public static (double X, double Y) Center(double px, double py, double size, double dx = 0, double dy = 0, double scale = 1.0) =>
        dx == 0 && dy == 0 && scale == 1.0 ? (px * size, py * size)
        : (((px - 0.5) * scale + 0.5 + dx) * size,
            ((py - 0.5) * scale + 0.5 + dy) * size);
}
