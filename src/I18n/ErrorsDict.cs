namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Per-language payload of the <c>Forge</c> error strings:
/// the claim / purchase / loadout equip error messages.</summary>
public sealed record ForgeErrorsDict(
    string NotSignedIn,
    string Network,
    string ClaimCapped,
    string ClaimAlreadyToday,
    string ClaimUnknownQuest,
    string ClaimTooManyRequests,
    string ClaimConditionUnmet,
    string ClaimNeedRiot,
    string ClaimQuestsDisabled,
    string ClaimFailed,
    string BuyInsufficient,
    string BuyAlreadyOwned,
    string BuyUnavailable,
    string BuyShopClosed,
    string BuyFailed,
    string EquipFailed);
