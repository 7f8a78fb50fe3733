/*
 * Gives the JSON shape of a published patch note for System.Text.Json. A PatchNote holds a
 * summary, and the summary holds highlights, counts and lists of champion, item, rune and system
 * entries. Each entry lists named changes with optional before and after values. Every property is
 * bound to its JSON key by attribute, so a C# property can be renamed freely, but changing an
 * attribute string breaks the mapping.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Logiciel_Assistant_LOL.Models;

public class PatchSummary
{
    [JsonPropertyName("subtitle")] public string Subtitle { get; set; } = "";
    [JsonPropertyName("highlights")] public List<string> Highlights { get; set; } = new();
    /// <summary>
    /// Counts is read from its own JSON object and is not derived from the lengths of the lists
    /// below.
    /// </summary>
    [JsonPropertyName("counts")] public PatchCounts Counts { get; set; } = new();
    [JsonPropertyName("champions")] public List<ChampionEntry> Champions { get; set; } = new();
    [JsonPropertyName("items")] public List<EntryBase> Items { get; set; } = new();
    [JsonPropertyName("runes")] public List<EntryBase> Runes { get; set; } = new();
    /// <summary>
    /// The JSON key for system changes is the French word "systeme", and the property name follows
    /// it.
    /// </summary>
    [JsonPropertyName("systeme")] public List<EntryBase> Systeme { get; set; } = new();
}

public class PatchCounts
{
    [JsonPropertyName("champions")] public int Champions { get; set; }
    [JsonPropertyName("items")] public int Items { get; set; }
    [JsonPropertyName("runes")] public int Runes { get; set; }
    [JsonPropertyName("systeme")] public int Systeme { get; set; }
}

/// <summary>Un patch publié par le backend (fonction "patch-notes").</summary>
public class PatchNote
{
    [JsonPropertyName("version")] public string Version { get; set; } = "";
    [JsonPropertyName("title")] public string Title { get; set; } = "";
    /// <summary>
    /// Summary starts as an empty object, so reading Summary.Champions when the key is absent
    /// yields an empty list rather than a null reference.
    /// </summary>
    [JsonPropertyName("summary_jsonb")] public PatchSummary Summary { get; set; } = new();
    [JsonPropertyName("image_url")] public string? ImageUrl { get; set; }
    /// <summary>
    /// Null when the payload has no published_at value.
    /// </summary>
    [JsonPropertyName("published_at")] public DateTime? PublishedAt { get; set; }
}

/// <summary>Un changement d'objet, de rune ou de système ; Type : buff / nerf / ajustement / refonte.</summary>
public class EntryBase
{
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    [JsonPropertyName("type")] public string Type { get; set; } = "";
    [JsonPropertyName("description")] public string Description { get; set; } = "";
    [JsonPropertyName("changes")] public List<ChangeEntry> Changes { get; set; } = new();
    /// <summary>Id d'objet Data Dragon (icône /img/item/{id}.png).</summary>
    [JsonPropertyName("ddragon_id")] public int? DdragonId { get; set; }
    /// <summary>Icône directe (runes).</summary>
    [JsonPropertyName("icon_url")] public string? IconUrl { get; set; }
}

/// <summary>
/// Only the Data Dragon key is added, so champion entries share the same change list and icon
/// fields as items and runes.
/// </summary>
public class ChampionEntry : EntryBase
{
    /// <summary>Clé Data Dragon (ex. "MonkeyKing").</summary>
    [JsonPropertyName("ddragon_key")] public string? DdragonKey { get; set; }
}

public class ChangeEntry
{
    [JsonPropertyName("label")] public string Label { get; set; } = "";
    /// <summary>Q, W, E, R ou passive (champions).</summary>
    [JsonPropertyName("spell")] public string? Spell { get; set; }
    /// <summary>
    /// Before and After are both optional, so a change may carry only its label.
    /// </summary>
    [JsonPropertyName("before")] public string? Before { get; set; }
    [JsonPropertyName("after")] public string? After { get; set; }
}
