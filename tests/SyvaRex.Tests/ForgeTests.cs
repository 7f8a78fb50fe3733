using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

public class ForgeTests
{
    private static ForgeErrorsDict E => Loc.I.T.Light.ForgeErrors;

    private static ForgeService.Cosmetic C(string slug, string rarity, int price, DateTime? from = null, DateTime? until = null) =>
        new() { Slug = slug, Rarity = rarity, PriceScales = price, AvailableFrom = from, AvailableUntil = until };

    [Fact]
    public void CatalogueKeepsTheAvailabilityWindowAndSortsByTierThenPrice()
    {
        var now = new DateTime(2025, 6, 1, 12, 0, 0, DateTimeKind.Utc);
        // East of UTC, System.Text.Json turns the server's "+00:00" times into local ones.
        var tz = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "Europe/Paris");
        TimeZoneInfo.ClearCachedData();
        var sinceHalfAnHour = System.Text.Json.JsonSerializer.Deserialize<ForgeService.Cosmetic>(
            """{"slug":"since-half-an-hour","rarity":"common","price_scales":20,"available_from":"2025-06-01T11:30:00+00:00"}""")!;
        var list = new List<ForgeService.Cosmetic>
        {
            sinceHalfAnHour,
            C("common-cheap", "common", 10),
            C("rare-dear", "rare", 500, from: now.AddDays(-1)),
            C("legendary", "legendary", 900, until: now.AddDays(1)),
            C("rare-cheap", "rare", 100, from: now, until: now),
            C("unknown-tier", "mythic", 5),
            C("not-yet", "legendary", 1, from: now.AddSeconds(1)),
            C("expired", "legendary", 1, until: now.AddSeconds(-1)),
        };

        var slugs = ForgeService.Catalogue(list, now).Select(c => c.Slug).ToList();
        Environment.SetEnvironmentVariable("TZ", tz);
        TimeZoneInfo.ClearCachedData();

        Assert.Equal(["legendary", "rare-cheap", "rare-dear", "unknown-tier", "common-cheap", "since-half-an-hour"], slugs);
        Assert.Equal(0, ForgeService.TierRank("mythic"));
    }

    [Fact]
    public void ClaimSuccessCarriesTheRewardAndCapIsARefusal()
    {
        Assert.Equal(new ClaimOutcome(true, false, 25, null, false),
            ForgeService.MapClaim(true, 200, """{"success":true,"capped":false,"reward":25,"quest_name":"x"}"""));
        Assert.Equal(new ClaimOutcome(false, true, 0, E.ClaimCapped, false),
            ForgeService.MapClaim(true, 200, """{"success":false,"capped":true,"reward":0}"""));
    }

    [Theory]
    [InlineData(409, """{"error":"already"}""", "ClaimAlreadyToday", false)]
    [InlineData(404, """{"error":"unknown"}""", "ClaimUnknownQuest", false)]
    [InlineData(429, "", "ClaimTooManyRequests", false)]
    [InlineData(400, """{"error":"condition"}""", "ClaimConditionUnmet", false)]
    [InlineData(403, """{"error":"Link your Riot account"}""", "ClaimNeedRiot", true)]
    [InlineData(403, """{"error":"quests disabled"}""", "ClaimQuestsDisabled", false)]
    [InlineData(500, "<html>bad gateway</html>", "ClaimFailed", false)]
    public void ClaimRefusalMapsStatusAndServerError(int code, string body, string field, bool noRiotLink)
    {
        var outcome = ForgeService.MapClaim(false, code, body);
        Assert.False(outcome.Success);
        Assert.Equal(typeof(ForgeErrorsDict).GetProperty(field)!.GetValue(E), outcome.Error);
        Assert.Equal(noRiotLink, outcome.NoRiotLink);
    }

    [Theory]
    [InlineData(402, "BuyInsufficient")]
    [InlineData(409, "BuyAlreadyOwned")]
    [InlineData(404, "BuyUnavailable")]
    [InlineData(403, "BuyShopClosed")]
    [InlineData(500, "BuyFailed")]
    public void PurchaseRefusalMapsTheStatus(int code, string field)
        => Assert.Equal(new PurchaseOutcome(false, (string?)typeof(ForgeErrorsDict).GetProperty(field)!.GetValue(E)),
            ForgeService.MapPurchaseError(code));

    [Fact]
    public void EquipRefusalSeparatesTheBadgeLimit()
    {
        Assert.Equal(new EquipOutcome(false, true, Loc.I.T.Light.Equipment.BadgeLimit),
            ForgeService.MapEquipError("""{"code":"P0001","message":"badge_limit_reached"}"""));
        Assert.Equal(new EquipOutcome(false, false, E.EquipFailed),
            ForgeService.MapEquipError("""{"message":"not owned"}"""));
    }
}
