using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Logiciel_Assistant_LOL.Models;

public class PatchSummary
{
    [JsonPropertyName("subtitle")] public string Subtitle { get; set; } = "";
    [JsonPropertyName("highlights")] public List<string> Highlights { get; set; } = new();
    [JsonPropertyName("counts")] public PatchCounts Counts { get; set; } = new();
    [JsonPropertyName("champions")] public List<ChampionEntry> Champions { get; set; } = new();
    [JsonPropertyName("items")] public List<EntryBase> Items { get; set; } = new();
    [JsonPropertyName("runes")] public List<EntryBase> Runes { get; set; } = new();
    [JsonPropertyName("systeme")] public List<EntryBase> Systeme { get; set; } = new();
}

public class PatchCounts
{
    [JsonPropertyName("champions")] public int Champions { get; set; }
    [JsonPropertyName("items")] public int Items { get; set; }
    [JsonPropertyName("runes")] public int Runes { get; set; }
    [JsonPropertyName("systeme")] public int Systeme { get; set; }
}
