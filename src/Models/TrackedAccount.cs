using System;
using System.Text.Json.Serialization;

namespace Logiciel_Assistant_LOL.Models;

/// <summary>
/// Compte joueur suivi en vraie Riot ID (gameName#tagLine).
/// </summary>
public class TrackedAccount
{
    /// <summary>puuid Riot réel.</summary>
    public string RealPuuid { get; set; } = "";

    /// <summary>gameName saisi.</summary>
    public string GameName { get; set; } = "";

    /// <summary>tagLine saisi.</summary>
    public string TagLine { get; set; } = "";

    /// <summary>Region/plateforme (« euw1 », « eun1 »…).</summary>
    public string Region { get; set; } = "euw1";

    /// <summary>Libellé court facultatif (fallback : Name → gameName#tagLine → RealPuuid).</summary>
    public string? Name { get; set; }

    /// <summary>
    /// AddedAt and LastUsed both default to MinValue until they are assigned.
    /// </summary>
    public DateTime AddedAt { get; set; } = DateTime.MinValue;

    public DateTime LastUsed { get; set; } = DateTime.MinValue;

    /// <summary>
    /// Not serialized, only recomputed. A blank Name falls back to gameName#tagLine, and if either
    /// half is empty it falls back to the puuid.
    /// </summary>
    [JsonIgnore]
    public string Label => string.IsNullOrWhiteSpace(Name)
        ? (string.IsNullOrEmpty(GameName) || string.IsNullOrEmpty(TagLine)
            ? RealPuuid
            : $"{GameName}#{TagLine}")
        : Name!;
}
