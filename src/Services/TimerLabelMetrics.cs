namespace Logiciel_Assistant_LOL.Services;

using System.Text.Json;
using System.Windows;

/// <summary>
/// Size and ink rectangle of a rendered timer label.
/// </summary>
public readonly record struct TimerLabelMetrics(double Width, double Height, Rect Ink)
{
    /// <summary>
    /// The ink rectangle of the label centred on <paramref name="center"/>, kept inside a square layer of
    /// <paramref name="side"/>.
    /// </summary>
    public Rect BoxAt((double, double) center, double side)
    {
        var box = Ink;
        box.Offset(Math.Clamp(center.Item1 - Width / 2, 0, Math.Max(0, side - Width)),
            Math.Clamp(center.Item2 - Height / 2, 0, Math.Max(0, side - Height)));
        return box;
    }
}
