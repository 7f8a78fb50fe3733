using System;
using System.Collections.Generic;

namespace Logiciel_Assistant_LOL.Models;

/// <summary>Rôles et strip de niveaux d’une card.</summary>
public static class MatchUpRoles
{
    public const int MinLevel = 1;
    public const int MaxLevel = 18;
    /// <summary>
    /// Only TOP can reach level 20. Every other role, and any unknown role, caps at 18.
    /// </summary>
    public const int MaxLevelTop = 20;

    public static readonly string[] All = { "TOP", "JUNGLE", "MID", "ADC", "SUPPORT" };

    /// <summary>
    /// Only JUNGLE and SUPPORT are shortened. Any other value, including null or an unknown role,
    /// is returned unchanged.
    /// </summary>
    public static string? ShortLabel(string? role) => role switch
    {
        "JUNGLE" => "JGL",
        "SUPPORT" => "SUP",
        _ => role
    };

    /// <summary>Normalise vers un rôle connu ou <c>null</c> (rôle non géré).</summary>
    public static string? Normalize(string? role)
    {
        if (string.IsNullOrWhiteSpace(role)) return null;
        // Trimming and upper-casing make " mid " match "MID". Anything not listed in All yields
        // null.
        var r = role.Trim().ToUpperInvariant();
        return Array.IndexOf(All, r) >= 0 ? r : null;
    }

    public static int MaxLevelForRole(string? role) =>
        Normalize(role) == "TOP" ? MaxLevelTop : MaxLevel;

    /// <summary>
    /// Example: level 25 gives 20 as TOP and 18 as MID. Level 0 gives 1 for any role.
    /// </summary>
    public static int ClampLevel(int level, string? role) =>
        Math.Min(MaxLevelForRole(role), Math.Max(MinLevel, level));
}

/// <summary>
/// Un champion dans un match-up (allié ou ennemi).
/// </summary>
public class MatchUpChampion
{
    public Guid? BuildId { get; set; }      // référence Mes builds (null si champion libre)
    public ItemBuild? TempBuild { get; set; } // build temporaire
    public string? Role { get; set; }       // TOP/JUNGLE/MID/ADC/SUPPORT ; null = rôle non géré
    public string Name { get; set; } = "";
    public string IconUrl { get; set; } = "";
    public Dictionary<string, double> BaseStats { get; set; } = new();
    /// <summary>
    /// Defaults to MinLevel and is not clamped when assigned.
    /// </summary>
    public int Level { get; set; } = 1;
}

public class MatchUp
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public string Mode { get; set; } = "1v1";          // "1v1" | "5v5"
    public List<MatchUpChampion> Allies { get; set; } = new();
    public List<MatchUpChampion> Enemies { get; set; } = new();
    public string QuickAnalysis { get; set; } = "";
    public string AdvancedAnalysis { get; set; } = "";
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime? LastAnalyzedAt { get; set; }
}
