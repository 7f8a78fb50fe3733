using System;
using System.Globalization;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>Boîte de la valeur affichée sous une icône de sort.</summary>
/// <param name="CenterX">Centre horizontal de la valeur.</param>
/// <param name="Bottom">Limite inférieure : intérieur bas du cadre de l'icône.</param>
/// <param name="DigitHeight">Hauteur du chiffre.</param>
/// <param name="MaxWidth">Largeur disponible pour le texte.</param>
/// <param name="AtFloor">Vrai quand la hauteur du chiffre est portée au plancher.</param>
public readonly record struct SpellValueBox(double CenterX, double Bottom, double DigitHeight, double MaxWidth, bool AtFloor);

/// <summary>
/// Placement et format de la valeur de dégâts affichée sous chaque icône de sort.
/// </summary>
public static class SpellDamageLayout
{
    /// <summary>
    /// Digit height = 0.18 × icon side × clamped scale. For example, 52 px × 0.18 × 1 = 9.36 px.
    /// </summary>
    public const double DigitRatio = 0.18;
    /// <summary>
    /// The insets are in fiftieths of the icon side. Together they lift the bottom 5/50 of the side
    /// above the icon's lower edge, which is 5.2 px for a 52 px icon.
    /// </summary>
    public const double FrameInset = 2.0 / 50.0;
    public const double BottomInset = 3.0 / 50.0;
    public const double MaxWidthRatio = 22.0 / 50.0;
    public const double FloorMaxWidthRatio = 30.0 / 50.0;
    public const double MinDigitHeight = 7.0;               // plancher de la hauteur du chiffre, en pixels

    /// <summary>Bord gauche du compteur de charges, en fraction du côté de l'icône depuis son centre.</summary>
    public const double ChargeCounterLeft = 0.25;
    /// <summary>Bord droit de la lettre de touche, en fraction du côté de l'icône depuis son centre.</summary>
    public const double KeyLetterRight = 19.0 / 50.0;
    /// <summary>
    /// ScaleChoices lists these three values in min, default, max order.
    /// </summary>
    public const double ScaleMin = 0.75, ScaleMax = 1.25;
    public const double ScaleDefault = 1.0;

    /// <summary>
    /// Borne l'échelle à [0,75 ; 1,25] ; une valeur non finie ou non positive vaut 1.
    /// </summary>
    public static double ClampScale(double scale) =>
        double.IsNaN(scale) || double.IsInfinity(scale) || scale <= 0
            ? ScaleDefault
            : Math.Clamp(scale, ScaleMin, ScaleMax);

    /// <summary>
    /// A box whose computed digit would fall under 7 px is replaced by FloorBox, and the scale is
    /// then ignored. With a 40 px icon at 0.75, the digit would be 5.4 px, so the floor applies.
    /// </summary>
    public static SpellValueBox Box(SpellSlot slot, double iconSide, double scale)
    {
        double raw = DigitRatio * iconSide * ClampScale(scale);
        bool floor = raw < MinDigitHeight;
        double digit = floor ? MinDigitHeight : raw;
        double bottom = slot.CenterY + iconSide / 2 - FrameInset * iconSide - BottomInset * iconSide;
        if (!floor)
            return new SpellValueBox { CenterX = slot.CenterX, Bottom = bottom, DigitHeight = digit,
                MaxWidth = MaxWidthRatio * iconSide, AtFloor = false };
        return FloorBox(slot, iconSide);
    }

    /// <summary>
    /// Boîte au plancher : centrée entre la lettre de touche et le compteur de charges, largeur bornée.
    /// </summary>
    public static SpellValueBox FloorBox(SpellSlot slot, double iconSide)
    {
        double bottom = slot.CenterY + iconSide / 2 - FrameInset * iconSide - BottomInset * iconSide;
        // The span runs from 0.38 side left of centre to 0.25 side right, 0.63 side in all. This
        // always exceeds 0.6, so for a positive side the Min keeps 0.6 × side. The centre ends up
        // 0.065 side left of the icon centre: for side 52, CenterX = centre − 3.38 and the width
        // is 31.2.
        double left = slot.CenterX - KeyLetterRight * iconSide;
        double right = slot.CenterX + ChargeCounterLeft * iconSide;
        double width = Math.Min(FloorMaxWidthRatio * iconSide, right - left);
        return new SpellValueBox { CenterX = (left + right) / 2, Bottom = bottom, DigitHeight = MinDigitHeight,
            MaxWidth = width, AtFloor = true };
    }

    /// <summary>
    /// Entier arrondi sous 999,5 ; au-delà, milliers suffixés « k » avec une décimale (aucune si elle est nulle,
    /// arrondis à l'entier en mode compact). « - » pour une valeur nulle, négative ou NaN.
    /// </summary>
    public static string Format(double value, CultureInfo culture, bool compact = false)
    {
        // NaN and non-positive values both show "-".
        if (double.IsNaN(value) || value <= 0) return "-";
        // Using 999.5 as the threshold sends a value that would round to 1000 to the "k" form
        // instead. Math.Round rounds midpoints to even by default, so 998.5 gives "998".
        if (value < 999.5) return Math.Round(value).ToString("F0", culture);
        double thousands = value / 1000.0;
        // Compact rounding is also to even: 1500 and 2500 both give "2k".
        if (compact) return Math.Round(thousands).ToString("F0", culture) + 'k';
        // 1234 becomes "1.2k" and 1960 becomes "2k". The decimal separator follows the culture, so
        // French shows "1,2k".
        double one = Math.Round(thousands, 1);
        return (one == Math.Floor(one) ? one.ToString("F0", culture) : one.ToString("F1", culture)) + 'k';
    }

    public static readonly double[] ScaleChoices = { ScaleMin, ScaleDefault, ScaleMax };
}
