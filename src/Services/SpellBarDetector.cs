using System;
using System.Linq;
using OpenCvSharp;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>One square cell of the spell bar, by its centre and side, in full-image pixels.</summary>
public readonly record struct SpellSlot(double CenterX, double CenterY, double Side)
{
    public double Left => CenterX - Side / 2d;
    public double Top => CenterY - Side / 2d;
    public double Right => CenterX + Side / 2d;
    public double Bottom => CenterY + Side / 2d;
}

/// <summary>The four spells of the bar and the champion's passive, which sits in a smaller cell slightly
/// above and left of Q.</summary>
/// <param name="Score">The detection's confidence: the weaker of the row's score and the passive's.</param>
public sealed record SpellBar(SpellSlot Passive, SpellSlot Q, SpellSlot W, SpellSlot E, SpellSlot R, double Score = 1d)
{
    public SpellSlot[] All => [Passive, Q, W, E, R];

    /// <summary>The distance between neighbouring cells, from Q to R over three steps.</summary>
    public double Pitch => (R.CenterX - Q.CenterX) / 3d;
}

/// <summary>Where the bar should be, and how close to it, in place of a full search.</summary>
/// <param name="QLeft">The Q cell's left edge, in pixels.</param>
/// <param name="QTop">The Q cell's top edge, in pixels.</param>
/// <param name="Side">The cell's side, in pixels.</param>
/// <param name="Radius">How far from <paramref name="QLeft"/>/<paramref name="QTop"/> to look for the Q cell.</param>
/// <param name="SideTolerance">How far the side may differ from <paramref name="Side"/> and still be searched.</param>
public readonly record struct SpellBarExpectation(double QLeft, double QTop, double Side, int Radius = 6, int SideTolerance = 2);

/// <summary>Finds the spell bar at the bottom of the screen as four bright-edged square cells in one
/// horizontal row, evenly pitched, with the passive cell just above and left of the first.</summary>
public static class SpellBarDetector
{
    /// <summary>The search area around the bottom centre of the screen, each relative to the screen height:
    /// how far left and right of the centre, and how far up from the bottom its top and bottom lie.</summary>
    public const double SearchLeft = 0.300;
    public const double SearchRight = 0.100;
    public const double SearchTop = 0.200;
    public const double SearchBottom = 0.020;

    /// <summary>How small and large a cell may be, relative to the screen height.</summary>
    public const double MinSideRatio = 0.022;
    public const double MaxSideRatio = 0.062;

    /// <summary>The distance between neighbouring cells, relative to the cell's side.</summary>
    public const double PitchRatio = 1.128;

    /// <summary>The passive cell's geometry relative to the pitch: how far left of Q's centre, how far above
    /// it, and its side.</summary>
    public const double PassiveFromQ = 0.871;
    public const double PassiveAboveQ = 0.100;
    public const double PassiveSidePitch = 0.631;

    /// <summary>How far left of Q, relative to the side, the passive cell may still reach.</summary>
    public const double MaxPassiveGap = 0.400;
    public const double MinScore = 25d;

    /// <summary>The search area, in full-image pixels, in the bar's place.</summary>
    public static Rect SearchArea(int width, int height) =>
        new(
            Math.Max(0, (int)(width / 2d - SearchLeft * height)),
            Math.Max(0, (int)(height - SearchTop * height)),
            Math.Min(width, (int)(width / 2d + SearchRight * height)) -
            Math.Max(0, (int)(width / 2d - SearchLeft * height)),
            Math.Min(height, (int)(height - SearchBottom * height)) -
            Math.Max(0, (int)(height - SearchTop * height)));

    /// <summary>The spell bar in <paramref name="image"/>, or null when no candidate scores at least
    /// <see cref="MinScore"/>.
    ///
    /// Given <paramref name="expected"/>, only the area around the expected bar is searched, for a Q cell
    /// within its radius and sides within its tolerance; otherwise the whole search area is searched over
    /// every plausible side.</summary>
    public static SpellBar? Detect(Mat image, SpellBarExpectation? expected = null)
    {
        Rect zone;
        int lo, hi;
        if (expected is { } e)
        {
            // Room for W/E/R three pitches right of Q, and for the passive up and left of it.
            var pitch = (int)Math.Ceiling(PitchRatio * (e.Side + e.SideTolerance));
            var reach = e.Radius + e.SideTolerance + (int)Math.Ceiling(MaxPassiveGap * e.Side + e.Side);
            zone = new Rect(
                Math.Max(0, (int)Math.Floor(e.QLeft) - reach),
                Math.Max(0, (int)Math.Floor(e.QTop) - e.Radius - 4),
                Math.Max(0, Math.Min(image.Cols, (int)Math.Ceiling(e.QLeft) + e.Radius + 3 * pitch + (int)e.Side + e.SideTolerance + 2) -
                Math.Max(0, (int)Math.Floor(e.QLeft) - reach)),
                Math.Max(0, Math.Min(image.Rows, (int)Math.Ceiling(e.QTop) + e.Radius + (int)e.Side + e.SideTolerance + 4) -
                Math.Max(0, (int)Math.Floor(e.QTop) - e.Radius - 4)));

            // Sides within the tolerance of the expected one.
            lo = (int)Math.Round(e.Side) - e.SideTolerance;
            hi = (int)Math.Round(e.Side) + e.SideTolerance;
        }
        else
        {
            zone = SearchArea(image.Cols, image.Rows);
            lo = (int)Math.Floor(MinSideRatio * image.Rows);
            hi = (int)Math.Ceiling(MaxSideRatio * image.Rows);
        }

        if (zone.Width < 16 || zone.Height < 16)
        {
            return null;
        }

        using var window = new Mat(image, zone);
        var edges = EdgeMaps.From(window);
        SpellBar? best = null;
        for (var s = Math.Max(8, lo); s <= hi; s++)
        {
            var bar = BestRow(edges, s, zone, expected);
            if (bar is not null && (best is null || bar.Score > best.Score))
            {
                best = bar;
            }
        }

        return best is not null && best.Score >= MinScore ? best : null;
    }

    private static SpellBar? BestRow(EdgeMaps b, int s, Rect zone, SpellBarExpectation? expected)
    {
        SpellSlot Slot(int x, int y, int side) =>
            new(zone.X + x + side / 2d, zone.Y + y + side / 2d, side);

        var cols = b.Width - s + 1;
        var rows = b.Height - s + 1;
        if (cols <= 0 || rows <= 0)
        {
            return null;
        }

        var score = new double[rows, cols];
        for (var y = 0; y < rows; y++)
        {
            for (var x = 0; x < cols; x++)
            {
                score[y, x] = b.Square(x, y, s);
            }
        }

        var pitch = (int)Math.Round(PitchRatio * s, MidpointRounding.AwayFromZero);
        var bestScore = double.NegativeInfinity;
        (int X, int Y, int P)? phase = null;
        var x0 = 0;
        var x1 = cols - 1;
        var y0 = 0;
        var y1 = rows - 1;
        if (expected is { } e)
        {
            // Only Q positions within the radius of the expected one.
            x0 = Math.Max(0, (int)Math.Floor(e.QLeft) - zone.X - e.Radius);
            x1 = Math.Min(cols - 1, (int)Math.Ceiling(e.QLeft) - zone.X + e.Radius);
            y0 = Math.Max(0, (int)Math.Floor(e.QTop) - zone.Y - e.Radius);
            y1 = Math.Min(rows - 1, (int)Math.Ceiling(e.QTop) - zone.Y + e.Radius);
        }
        for (var p = pitch - 1; p <= pitch + 1; p++)
        {
            for (var y = y0; y <= y1; y++)
            {
                for (var x = x0; x <= x1 && x + 3 * p < cols; x++)
                {
                    var value = score[y, x];
                    for (var k = 1; k <= 3 && value > bestScore; k++)
                    {
                        var xk = x + k * p;
                        var local = score[y, xk];
                        if (xk + 1 < cols)
                        {
                            local = Math.Max(local, score[y, xk + 1]);
                        }
                        if (xk - 1 >= 0)
                        {
                            local = Math.Max(local, score[y, xk - 1]);
                        }
                        value = Math.Min(value, local);
                    }

                    if (value > bestScore)
                    {
                        bestScore = value;
                        phase = (x, y, p);
                    }
                }
            }
        }

        if (phase is not { } ph)
        {
            return null;
        }

        var xs = new int[4];
        xs[0] = ph.X;
        for (var k = 1; k <= 3; k++)
        {
            // The best score within a pixel of the predicted cell.
            var c = ph.X + k * ph.P;
            var best = c;
            foreach (var xc in new[] { c - 1, c + 1 })
            {
                if (xc >= 0 && xc < cols && score[ph.Y, xc] > score[ph.Y, best])
                {
                    best = xc;
                }
            }

            xs[k] = best;
        }

        var measuredPitch = (xs[3] - xs[0]) / 3d;

        var passiveFound = FindPassive(b, xs[0] + s / 2d, ph.Y + s / 2d, measuredPitch);
        if (passiveFound is not { } pp)
        {
            return null;
        }

        var barScore = Math.Min(bestScore, pp.Score);
        var qSlot = Slot(xs[0], ph.Y, s);

        var side = PassiveSidePitch * measuredPitch;
        return new SpellBar(
            new SpellSlot(qSlot.CenterX - PassiveFromQ * measuredPitch, qSlot.CenterY - PassiveAboveQ * measuredPitch, side),
            Slot(xs[0], ph.Y, s),
            Slot(xs[1], ph.Y, s),
            Slot(xs[2], ph.Y, s),
            Slot(xs[3], ph.Y, s),
            barScore);
    }

    /// <summary>The passive cell up and left of Q: the best-scoring square of about its predicted side within
    /// ±2 pixels of its predicted place, refined to the edge lines around it where all four are found, in
    /// edge-map pixels.</summary>
    private static (double CenterX, double CenterY, double Side, double Score)? FindPassive(
        EdgeMaps b, double qCenterX, double qCenterY, double pitch)
    {
        var p0 = qCenterX - PassiveFromQ * pitch;
        var y0 = qCenterY - PassiveAboveQ * pitch;
        var size = (int)Math.Round(PassiveSidePitch * pitch, MidpointRounding.AwayFromZero);
        (int X, int Y, int S, double Score)? found = null;
        for (var s = size - 2; s <= size + 2; s++)
        {
            var ox = (int)Math.Round(p0 - s / 2d);
            var oy = (int)Math.Round(y0 - s / 2d);
            for (var y = oy - 2; y <= oy + 2; y++)
            {
                for (var x = ox - 2; x <= ox + 2; x++)
                {
                    var squareScore = b.Square(x, y, s);
                    if (found is not { } best || squareScore > best.Score)
                    {
                        found = (x, y, s, squareScore);
                    }
                }
            }
        }

        if (found is not { } f)
        {
            return null;
        }

        var (x0, y0f, size_, score) = f;

        // Look for each of the four edges within a few pixels of the found square, over its middle stretch.
        var left = b.Line(vertical: true, x0 - 3, x0 + 3, y0f + System.Math.Max(2, size_ / 4), System.Math.Max(2, size_ / 2));
        var right = b.Line(vertical: true, x0 + size_ - 4, x0 + size_ + 2, y0f + System.Math.Max(2, size_ / 4), System.Math.Max(2, size_ / 2));
        var top = b.Line(vertical: false, y0f - 3, y0f + 3, x0 + System.Math.Max(2, size_ / 4), System.Math.Max(2, size_ / 2));
        var bottom = b.Line(vertical: false, y0f + size_ - 4, y0f + size_ + 2, x0 + System.Math.Max(2, size_ / 4), System.Math.Max(2, size_ / 2));

        return left is { } l && right is { } r && top is { } t && bottom is { } _bottom
            ? ((l + r) / 2d + 1d, (t + _bottom) / 2d + 1d, (r - l), score)
            : (x0 + size_ / 2d, y0f + size_ / 2d, size_, score);
    }

    /// <summary>Cumulated ridge maps of the grey image, one along columns and one along rows, so that the
    /// mean ridge strength along any vertical or horizontal run, and so a square's four sides, costs a
    /// subtraction.</summary>
    internal sealed class EdgeMaps
    {
        public int Width { get; private init; }
        public int Height { get; private init; }

        public static EdgeMaps From(Mat bgr)
        {
            // How much a pixel stands out above the mean of its two neighbours two pixels away.
            static float Ramp(float centre, float s, float t) => Math.Max(0f, centre - 0.5f * (s + t));
            using var gray = StructureIconDetector.ToGray(bgr);
            var w = gray.Cols;
            var h = gray.Rows;
            var g = new float[h, w];
            for (var y = 0; y < h; y++)
            {
                for (var x = 0; x < w; x++)
                {
                    g[y, x] = gray.At<byte>(y, x);
                }
            }

            // Ridges across the row (vertical lines) and across the column (horizontal lines).
            var hFore = new float[h, w];
            var vFore = new float[h, w];
            for (var y = 0; y < h; y++)
            {
                for (var x = 0; x < w; x++)
                {
                    hFore[y, x] = Ramp(g[y, x], g[y, Math.Max(0, x - 2)], g[y, Math.Min(w - 1, x + 2)]);
                    vFore[y, x] = Ramp(g[y, x], g[Math.Max(0, y - 2), x], g[Math.Min(h - 1, y + 2), x]);
                }
            }

            var col = new float[h + 1, w];
            var row = new float[h, w + 1];
            for (var y = 0; y < h; y++)
            {
                for (var x = 0; x < w; x++)
                {
                    var f = Math.Max(hFore[y, x], x + 1 < w ? hFore[y, x + 1] : 0f);
                    var fv = Math.Max(vFore[y, x], y + 1 < h ? vFore[y + 1, x] : 0f);
                    col[y + 1, x] = col[y, x] + f;
                    row[y, x + 1] = row[y, x] + fv;
                }
            }

            return new EdgeMaps { Width = w, Height = h, _col = col, _row = row };
        }

        private double Vertical(int x, int y, int s) => (_col[y + s, x] - _col[y, x]) / s;
        private double Horizontal(int x, int y, int s) => (_row[y, x + s] - _row[y, x]) / s;

        /// <summary>The position of a line between <paramref name="from"/> and <paramref name="to"/>, measured
        /// over the run from <paramref name="start"/> of <paramref name="length"/> pixels: the middle of the
        /// positions whose response is at least 90% of the strongest. Null where the run does not fit or there
        /// is no response.</summary>
        public double? Line(bool vertical, int from, int to, int start, int length)
        {
            var n = vertical ? Width : Height;
            var across = vertical ? Height : Width;
            if (length <= 0 || start < 0 || start + length > across)
            {
                return null;
            }

            from = Math.Max(0, from);
            to = Math.Min(n - 1, to);
            if (to < from)
            {
                return null;
            }

            var response = new double[to - from + 1];
            for (var k = from; k <= to; k++)
            {
                response[k - from] = vertical
                    ? Vertical(k, start, length)
                    : Horizontal(start, k, length);
            }

            var max = response.Max();
            if (max <= 0)
            {
                return null;
            }

            var first = Array.FindIndex(response, v => v >= 0.9 * max);
            var last = Array.FindLastIndex(response, v => v >= 0.9 * max);
            return from + (first + last) / 2d;
        }

        /// <summary>What one square's four sides are worth: the weakest of their mean ridge strengths, or 0
        /// where the square does not fit.</summary>
        public double Square(int x, int y, int s)
        {
            if (x < 0 || y < 0 || x + s > Width || y + s > Height || s < 4)
            {
                return 0;
            }

            return
                Math.Min(Math.Min(Vertical(x, y, s), Vertical(x + s - 2, y, s)),
                    Math.Min(Horizontal(x, y, s), Horizontal(x, y + s - 2, s)));
        }

        private float[,] _col = new float[0, 0];
        private float[,] _row = new float[0, 0];
    }
}
