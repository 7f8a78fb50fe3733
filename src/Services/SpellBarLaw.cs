using System;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Loi pure de la barre de sorts, indépendante du jeu et de l'UI.
/// Origine : centre horizontal de l'écran, bord bas de l'écran ; toutes les longueurs sont en multiples du pitch.
/// </summary>
public static class SpellBarLaw
{
    /// <summary>
    /// Worked values: at a height of 1440 the pitch is about 58.67 px with gs 0 and about 88.67 px
    /// with gs 1.
    /// </summary>
    public const double PitchBase = 0.040740740740740744; // 77/1890 : pitch = h × (0,040740740740740744 + 0,020833333333333332 × gs)
    public const double PitchPerScale = 0.020833333333333332;
    public const double RowOffset = -0.024;
    public const double SpellCenterFromBottom = 1.552;
    public const double PassiveCenterX = -3.895;
    public const double PassiveCenterFromBottom = 1.652;
    public const double PassiveSide = 0.631;
    public const double IconSide = 0.886;                 // côté de l'icône, cadre inclus
    /// <summary>
    /// IsProven accepts these bounds with 0.5 px of tolerance on height and 0.01 on aspect.
    /// </summary>
    public const double MinProvenHeight = 720, MaxProvenHeight = 1440;
    public const double MinProvenAspect = 1.25, MaxProvenAspect = 16.0 / 9.0;
    /// <summary>
    /// Borne globalScale à [0,1] ; une valeur non finie vaut 0.
    /// </summary>
    public static double ClampScale(double globalScale) =>
        double.IsNaN(globalScale) || double.IsInfinity(globalScale)
            ? 0.0
            : Math.Clamp(globalScale, 0.0, 1.0);

    /// <summary>Pitch de la barre en pixels physiques, avant arrondi jeu.</summary>
    public static double Pitch(double height, double globalScale) =>
        height * (PitchBase + PitchPerScale * ClampScale(globalScale));

    /// <summary>
    /// Mesures en pixels physiques avant arrondi : passif puis Q, W, E et R.
    /// </summary>
    public static SpellBar Compute(double width, double height, double globalScale)
    {
        double pitch = Pitch(height, globalScale);
        double centerX = width / 2.0;
        // The Y axis points down, so the row sits 1.552 pitch above the bottom edge. At 2560×1440
        // with gs 0 that is 1440 − 91.05 = 1348.95.
        double ySorts = height - SpellCenterFromBottom * pitch;
        double iconSide = IconSide * pitch;
        // Slots are one pitch apart, and RowOffset shifts the whole row slightly left. With k = -3
        // for Q, Q sits 3.024 pitch left of centre: 1280 − 177.41 = 1102.59 at 2560×1440 with gs
        // 0.
        SpellSlot Sort(int k) => new(centerX + (k + RowOffset) * pitch, ySorts, iconSide);
        return new SpellBar(
            new SpellSlot(centerX + PassiveCenterX * pitch, height - PassiveCenterFromBottom * pitch,
                PassiveSide * pitch),
            Sort(-3), Sort(-2), Sort(-1), Sort(0),
            1);
    }

    /// <summary>Définition 720–1440 et ratio 5:4 à 16:9, bords inclus (tolérances 0,5 px et 0,01).</summary>
    public static bool IsProven(double physicalWidth, double physicalHeight)
    {
        // A zero or negative size would give a meaningless or infinite aspect, so it is rejected
        // first.
        if (physicalWidth <= 0 || physicalHeight <= 0) return false;
        // The 1280×1024 reference point has an aspect of exactly 1.25, on the inclusive lower
        // bound.
        double aspect = physicalWidth / physicalHeight;
        return physicalHeight >= MinProvenHeight - 0.5 && physicalHeight <= MaxProvenHeight + 0.5
               && aspect >= MinProvenAspect - 0.01 && aspect <= MaxProvenAspect + 0.01;
    }

    /// <summary>
    /// Attendu de contrôle pour la case du Q : côté = 0,889 × pitch, centré sur le centre du Q.
    /// </summary>
    public static SpellBarExpectation Expect(double width, double height, double globalScale, int radius = 6)
    {
        SpellBar bar = Compute(width, height, globalScale);
        // The control square uses its own ratio (0.889), not IconSide. At 1440 with gs 0 that
        // gives about 52.16 px.
        double side = 0.889 * Pitch(height, globalScale);
        // Returns the top-left corner: the Q centre minus half the side on both axes.
        return new SpellBarExpectation(bar.Q.CenterX - side / 2, bar.Q.CenterY - side / 2, side, radius, 2);
    }

    /// <summary>
    /// Les 12 points de référence : fichier de capture, définition et globalScale.
    /// </summary>
    public static readonly (string File, int Width, int Height, double GlobalScale)[] Points =
    {
        ("spells-2560x1440-plein-gs0.png", 2560, 1440, 0.00),
        ("spells-2560x1440-plein-gs0-levelup.png", 2560, 1440, 0.00),
        ("spells-2560x1440-plein-gs0-appris.png", 2560, 1440, 0.00),
        ("spells-2560x1440-plein-gs0-recharge.png", 2560, 1440, 0.00),
        ("spells-2560x1440-plein-gs25.png", 2560, 1440, 0.25),
        ("spells-2560x1440-plein-gs50.png", 2560, 1440, 0.50),
        ("spells-2560x1440-plein-gs75.png", 2560, 1440, 0.75),
        ("spells-2560x1440-plein-gs100.png", 2560, 1440, 1.00),
        ("spells-1920x1080-fenetre-gs0.png", 1920, 1080, 0.00),
        ("spells-1920x1080-fenetre-gs100.png", 1920, 1080, 1.00),
        ("spells-1280x720-fenetre-gs50.png", 1280, 720, 0.50),
        ("spells-1280x1024-fenetre-gs100.png", 1280, 1024, 1.00),
    };
}
