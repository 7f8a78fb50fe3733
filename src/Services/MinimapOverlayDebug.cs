namespace Logiciel_Assistant_LOL.Services;

using System.Globalization;
using System.Text;
using System.Windows;

/// <summary>
/// The diagnostic mode of the steady overlays, switched on by an environment variable: it describes the detected
/// minimap area, the layer offset and the inhibitor centres as text.
/// </summary>
public static class MinimapOverlayDebug
{
    internal const string EnvVar = "SYVAREX_INHIB_DEBUG";

    public static bool Enabled => IsEnabled(Environment.GetEnvironmentVariable(EnvVar));

    internal static bool IsEnabled(string? value) => !string.IsNullOrWhiteSpace(value);

    /// <summary>
    /// The inhibitor centres in desktop DIP, in a fixed key order. Without a <paramref name="resolve"/> the positions
    /// come from <see cref="StructurePositions"/>; otherwise from the given resolution.
    /// </summary>
    public static IReadOnlyList<(string Key, double X, double Y)> InhibitorPoints(
        MinimapGeometry geo,
        MinimapLayerOffset? offset = null,
        Func<string, ResolvedStructurePosition?>? resolve = null) =>
        Ordre.Select(k => (Key: k, Pos: Position(k, resolve)))
             .Where(e => e.Pos is not null)
             .Select(e =>
             {
                 var (x, y) = StructurePositions.Center(e.Pos!.Value, geo.Size, offset);
                 return (e.Key, geo.Left + x, geo.Top + y);
             })
             .ToList();

    private static ResolvedStructurePosition? Position(string key, Func<string, ResolvedStructurePosition?>? resolve)
        => resolve is null
            ? StructurePositions.Resolve(key, null, null, CampPositionService.InhibitorOverlayPositions)
            : resolve(key);

    /// <summary>
    /// The whole diagnostic text: calibration key and status, geometry, window, team, layer offset, structure
    /// status and, when the geometry is known, the inhibitor centres in physical pixels.
    /// </summary>
    public static string Describe(
        string? calibrationKey,
        string? storedStatus,
        MinimapGeometry geo,
        double windowWidth,
        double windowHeight,
        double dpiX,
        double dpiY,
        string? localTeam = null,
        MinimapLayerOffset? offset = null,
        Func<string, ResolvedStructurePosition?>? resolve = null,
        string? structureStatus = null)
    {
        static string N(double v) => v.ToString("0.#", CultureInfo.InvariantCulture);

        var txt = new StringBuilder();
        txt.AppendLine(EnvVar);
        txt.AppendLine("key   " + (calibrationKey ?? "(game.cfg unreadable)"));
        txt.AppendLine("calib " + (storedStatus ?? "none") +
                       "  (Confirmed if it agrees with the size law; otherwise the law; otherwise nothing)");
        if (!geo.IsKnown)
        {
            txt.AppendLine("geo   UNKNOWN -> minimap layers HIDDEN (timers, path)");
            txt.AppendLine("      (no proven size law and nothing Confirmed for this key, game.cfg unreadable, or game.cfg != PersistedSettings.json)");
        }
        else
            txt.AppendLine($"geo   L={N(geo.Left)} T={N(geo.Top)} S={N(geo.Size)} DIP");
        txt.AppendLine($"win   {N(windowWidth)}x{N(windowHeight)} DIP  dpi={N(dpiX * 100)}%x{N(dpiY * 100)}%");
        txt.AppendLine("team  " + (string.IsNullOrEmpty(localTeam) ? "?" : localTeam) + " (local player)");
        // Offset null reports the undisplaced layer.
        var (dx, dy, scale) = offset is null
            ? (0.0, 0.0, 1.0)
            : MinimapLayerLayout.Clamp(offset.Dx, offset.Dy, offset.Scale);
        txt.AppendLine($"layer dx={dx.ToString("0.0000", CultureInfo.InvariantCulture)} " +
                       $"dy={dy.ToString("0.0000", CultureInfo.InvariantCulture)} " +
                       $"scale={scale.ToString("0.000", CultureInfo.InvariantCulture)} (fraction of side)");
        txt.AppendLine("struct " + (structureStatus ?? "?") + "  (M measured / S stored / C constant)");

        if (!geo.IsKnown)
            return txt.Append("inhib centers: none (layers hidden)").ToString();

        txt.AppendLine("inhib centers, screen px (physical); score, date of measure " +
                       $"(min {N2(0.6)}):");
        foreach (var (key, sx, sy) in InhibitorPoints(geo, offset, resolve))
        {
            var pos = Position(key, resolve);
            txt.AppendLine($"  {key,-9} {N(sx * dpiX),7} {N(sy * dpiY),7}  " +
                           $"{StructurePositions.Letter(pos?.Source ?? StructurePositionSource.Constant)}" +
                           MeasureDetail(pos));
        }

        return txt.ToString().TrimEnd();
    }

    private static string N2(double v) => v.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// Score and date of a measure (<c>" 0.82 2026-09-11"</c>), appended after the letter. Empty for a Constant.
    /// </summary>
    internal static string MeasureDetail(ResolvedStructurePosition? pos)
        => pos is { Source: not StructurePositionSource.Constant }
            ? $" {pos.Value.Score?.ToString("0.00", CultureInfo.InvariantCulture) ?? "?"} " +
              $"{pos.Value.MeasuredAt ?? "?"}"
            : "";

    static readonly string[] Ordre = ["ORDER_Top", "ORDER_Mid", "ORDER_Bot", "CHAOS_Top", "CHAOS_Mid", "CHAOS_Bot"];
}
