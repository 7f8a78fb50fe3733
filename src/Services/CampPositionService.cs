using System.Collections.Generic;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Positions des camps neutres et des structures sur la minimap, exprimées en
/// fraction de la minimap.
///
/// Clé : CampType_Team — BlueBuff, Gromp, Wolves, Raptors, RedBuff, Krugs, Scuttler.
/// Valeur : (X, Y, Color) — Color est un hex CSS.
/// </summary>
public static class CampPositionService
{
    /// <summary>
    /// All coordinates are fractions of the minimap with Y growing downward, so ORDER sits
    /// bottom-left and CHAOS top-right. A nexus turret sits at its nexus plus its vector: ORDER_P5
    /// gives (0.1061 + 0.0122, 0.8878 - 0.0442) = (0.1183, 0.8436). CHAOS vectors do not have the
    /// same magnitudes as ORDER's, so they cannot be obtained by negating them. NexusOf keeps the
    /// text before the first underscore: "CHAOS_P4" maps to "CHAOS_Nexus".
    /// </summary>
    public static readonly Dictionary<string, (double X, double Y, string Color)> EditorPositions = new()
    {
        { "BlueBuff_Blue", (0.25, 0.46, "#4FC3F7") },
        { "Gromp_Blue",    (0.15, 0.43, "#81C784") },
        { "Wolves_Blue",   (0.25, 0.56, "#90A4AE") },
        { "Raptors_Blue",  (0.47, 0.64, "#FFB74D") },
        { "RedBuff_Blue",  (0.52, 0.73, "#EF5350") },
        { "Krugs_Blue",    (0.57, 0.83, "#A1887F") },
        { "Scuttler_Blue", (0.30, 0.35, "#4DD0E1") },
        { "BlueBuff_Red",  (0.75, 0.54, "#4FC3F7") },
        { "Gromp_Red",     (0.85, 0.57, "#81C784") },
        { "Wolves_Red",    (0.74, 0.43, "#90A4AE") },
        { "Raptors_Red",   (0.52, 0.35, "#FFB74D") },
        { "RedBuff_Red",   (0.48, 0.26, "#EF5350") },
        { "Krugs_Red",     (0.44, 0.17, "#A1887F") },
        { "Scuttler_Red",  (0.72, 0.65, "#4DD0E1") }
    };

    /// <summary>
    /// This table uses the same fourteen keys and colours as EditorPositions. Its values leave the
    /// 0–1 range, for example Gromp_Blue at X -0.20.
    /// </summary>
    public static readonly Dictionary<string, (double X, double Y, string Color)> OverlayPositions = new()
    {
        // Camps de l'équipe bleue
        { "BlueBuff_Blue", (-0.08, 0.42, "#4FC3F7") },
        { "Gromp_Blue",    (-0.20, 0.38, "#81C784") },
        { "Wolves_Blue",   (-0.07, 0.57, "#90A4AE") },
        { "Raptors_Blue",  ( 0.28, 0.70, "#FFB74D") },
        { "RedBuff_Blue",  ( 0.33, 0.82, "#EF5350") },
        { "Krugs_Blue",    ( 0.39, 0.96, "#A1887F") },
        { "Scuttler_Blue", ( 0.00, 0.23, "#4DD0E1") },
        // Camps de l'équipe rouge
        { "BlueBuff_Red",  ( 0.68, 0.54, "#4FC3F7") },
        { "Gromp_Red",     ( 0.81, 0.57, "#81C784") },
        { "Wolves_Red",    ( 0.67, 0.38, "#90A4AE") },
        { "Raptors_Red",   ( 0.35, 0.27, "#FFB74D") },
        { "RedBuff_Red",   ( 0.28, 0.12, "#EF5350") },
        { "Krugs_Red",     ( 0.20, 0.00, "#A1887F") },
        { "Scuttler_Red",  ( 0.60, 0.70, "#4DD0E1") },
    };

    // Inhibiteurs — clé "{TEAM}_{LANE}", valeur (X, Y) sans couleur.
    public static readonly Dictionary<string, (double X, double Y)> InhibitorOverlayPositions = new()
    {
        { "ORDER_Top", (0.0802, 0.7565) },
        { "ORDER_Mid", (0.2191, 0.7825) },
        { "ORDER_Bot", (0.2344, 0.9168) },
        { "CHAOS_Top", (0.7642, 0.0771) },
        { "CHAOS_Mid", (0.784, 0.21) },
        { "CHAOS_Bot", (0.9199, 0.2344) },
    };

    // Nexus de chaque équipe.
    public static readonly Dictionary<string, (double X, double Y)> NexusOverlayPositions = new()
    {
        { "ORDER_Nexus", (0.1061, 0.8878) },  // coin bas-gauche
        { "CHAOS_Nexus", (0.8970, 0.1061) },  // coin haut-droit
    };

    // Déplacement de chaque tourelle de nexus depuis le centre de son nexus ;
    // CHAOS reprend la structure d'ORDER avec des signes opposés.
    public static readonly Dictionary<string, (double X, double Y)> NexusTurretVectors = new()
    {
        { "ORDER_P5", ( 0.0122, -0.0442) },
        { "ORDER_P4", ( 0.0441, -0.0127) },
        { "CHAOS_P5", (-0.0122,  0.0382) },
        { "CHAOS_P4", (-0.0428,  0.0061) },
    };

    /// <summary>
    /// Clé de position du nexus défendu par une tourelle d'une équipe ("ORDER_Nexus"/"CHAOS_Nexus"),
    /// déduite du préfixe d'équipe de la clé de tourelle.
    /// </summary>
    public static string NexusOf(string turretKey) => turretKey.Split('_')[0] + "_Nexus";
}
