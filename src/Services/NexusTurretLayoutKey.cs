namespace Logiciel_Assistant_LOL.Services;

/// <summary>Clé de calcul de la taille commune des chronos tourelles Nexus.</summary>
public readonly record struct NexusTurretLayoutKey(double Side, double FontSize, double PixelsPerDip,
                                                   NexusBaseLayout Order, NexusBaseLayout Chaos)
{
    // Police propre au côté CHAOS ; à défaut, FontSize.
    public double? ChaosFontSize { get; init; }
    /// <summary>
    /// Computed, so equality ignores it but not ChaosFontSize: a null key and one set to FontSize
    /// differ. Null with FontSize 12 yields 12.
    /// </summary>
    public double ChaosInhibFontSize => ChaosFontSize ?? FontSize;
}

/// <summary>Ancrages des libellés d'une base.</summary>
public readonly record struct NexusBaseLayout((double X, double Y) P5, (double X, double Y) P4,
                                              (double X, double Y) Top, (double X, double Y) Mid,
                                              (double X, double Y) Bot);
