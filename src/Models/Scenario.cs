using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Logiciel_Assistant_LOL.Models;

/// <summary>
/// Scénario (play book) d'équipe, ligne de la table <c>scenarios</c> lue et écrite par ScenarioService :
/// les champions alliés et ennemis par rôle, et les tracés posés sur la map.
/// </summary>
public class Scenario
{
    [JsonPropertyName("id")]         public string? Id { get; set; }
    [JsonPropertyName("name")]       public string Name { get; set; } = "";
    [JsonPropertyName("allies")]     public List<ScenarioAlly> Allies { get; set; } = new();
    [JsonPropertyName("drawings")]   public List<ScenarioDrawing> Drawings { get; set; } = new();
    [JsonPropertyName("created_at")] public DateTimeOffset CreatedAt { get; set; }
}

/// <summary>Champion choisi pour un rôle, dans l'équipe alliée ou (Enemy) dans l'équipe adverse.</summary>
public class ScenarioAlly
{
    /// <summary>Rôle : TOP, JGL, MID, ADC ou SUP.</summary>
    [JsonPropertyName("role")]     public string Role { get; set; } = "";
    /// <summary>Clé Data Dragon du champion (ex. "MonkeyKing").</summary>
    [JsonPropertyName("champion")] public string Champion { get; set; } = "";
    [JsonPropertyName("enemy")]    public bool Enemy { get; set; }
}

/// <summary>
/// Tracé sur la map : ward, flèche de rotation, zone d'engagement, ping ou lane prioritaire.
/// Positions relatives à la map (0 → 1, origine en haut à gauche).
/// </summary>
public class ScenarioDrawing
{
    public const string Ward = "ward", Arrow = "arrow", Zone = "zone", Ping = "ping", Lane = "lane";

    [JsonPropertyName("type")]    public string Type { get; set; } = "";
    [JsonPropertyName("x")]       public double X { get; set; }
    [JsonPropertyName("y")]       public double Y { get; set; }
    /// <summary>Point d'arrivée d'une flèche.</summary>
    [JsonPropertyName("x2")]      public double? X2 { get; set; }
    [JsonPropertyName("y2")]      public double? Y2 { get; set; }
    /// <summary>Type de ward (yellow, control, blue), de ping (danger, help, fight) ou lane (TOP, MID, BOT).</summary>
    [JsonPropertyName("variant")] public string? Variant { get; set; }
    /// <summary>Phase de jeu : all, early, mid ou late.</summary>
    [JsonPropertyName("phase")]   public string Phase { get; set; } = "all";
}
