namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Translated display labels for the 5 tiers shown in the membership nav cell.</summary>
public sealed record NavTiersDict(string Apprenti, string Forgeron, string Maitre, string Legion, string Admin)
{
    /// <summary>Translated label for a tier id; an unknown tier is returned as is, and an empty one falls back to the Apprenti label.</summary>
    public string Label(string? tier) => (tier ?? "").ToLowerInvariant() switch
    {
        "apprenti" => Apprenti,
        "forgeron" => Forgeron,
        "maître" => Maitre,
        "légion" => Legion,
        "admin" => Admin,
        _ => string.IsNullOrWhiteSpace(tier) ? Apprenti : tier,
    };
}
