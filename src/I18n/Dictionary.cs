namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Positional record: every locale must pass all eighteen strings in this order, so adding or
/// moving a field breaks each constructor call.
/// </summary>
public sealed record QuestsDict(
    string Eyebrow,
    string Title,
    string Subtitle,
    string Disabled,
    string LinkRiot,
    string StreakHint,
    string Loading,
    string Retry,
    string SignedOut,
    string Empty,
    string CapProgress,
    string RewardLabel,
    string RewardValue,
    string Claim,
    string Claimed,
    string StreakZero,
    string StreakOne,
    string StreakOther);

/// <summary>One line per rarity. The caller passes the wire word.</summary>
public sealed record ShopRarityDict(string Legendary, string Rare, string Common)
{
    /// <summary>Total over the wire's three words -- and over "" and null -- so a draft always says something.</summary>
    public string Label(string? rarity) => rarity switch
    {
        "legendary" => Legendary,
        "rare" => Rare,
        _ => Common,
    };
}

/// <summary>
/// Rarity labels go through Rarity.Label, which maps any unknown, empty or null rarity to Common.
/// </summary>
public sealed record ShopDict(
    string Eyebrow,
    string Title,
    string Subtitle,
    string Closed,
    string Loading,
    string Retry,
    string Empty,
    string Buy,
    string Buying,
    string Owned,
    string Unavailable,
    string GenericError,
    ShopRarityDict Rarity,
    CosmeticTypeDict Types);
