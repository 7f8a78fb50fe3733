using System.Text.Json;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

// WyrmBackendService n'a pas de handler injectable : ClaudeService est couvert par sa lecture du quota ;
// MatchUpService écrit dans un chemin fixe, sans override : pas de test de stockage.
public class MatchUpTests
{
    [Fact]
    public void RolesNormalizeToKnownPostsAndTopAloneReachesLevelTwenty()
    {
        Assert.Equal("JUNGLE", MatchUpRoles.Normalize(" jungle "));
        Assert.Null(MatchUpRoles.Normalize("BOTTOM"));
        Assert.Null(MatchUpRoles.Normalize(""));
        Assert.Equal("SUP", MatchUpRoles.ShortLabel("SUPPORT"));
        Assert.Equal("MID", MatchUpRoles.ShortLabel("MID"));

        Assert.Equal(20, MatchUpRoles.ClampLevel(25, "top"));
        Assert.Equal(18, MatchUpRoles.ClampLevel(20, "MID"));
        Assert.Equal(18, MatchUpRoles.ClampLevel(19, null));
        Assert.Equal(1, MatchUpRoles.ClampLevel(0, "TOP"));
    }

    [Fact]
    public void CanAffordComparesTheRemainingQuotaWithTheCostOfTheRequestedKind()
    {
        var q = new MatchUpAnalysisResult { Remaining = 2, CostQuick = 1, CostDetailed = 3 };
        Assert.True(q.CanAfford(false));
        Assert.False(q.CanAfford(true));
        q.Remaining = 3;
        Assert.True(q.CanAfford(true));
        Assert.True(new MatchUpAnalysisResult { Remaining = 0 }.CanAfford(true)); // coût inconnu : pas de grisage
    }

    [Fact]
    public void QuotaIsReadFromTheBackendBodyAndMissingFieldsKeepTheirDefaults()
    {
        var body = JsonDocument.Parse("""
            {"analysis":"x","model":"claude","used":4,"limit":10,"remaining":6,
             "costs":{"quick":1,"detailed":3},"resets_at":"2025-06-02T00:00:00Z"}
            """).RootElement;
        var q = ClaudeService.ReadQuota(body);
        Assert.Equal((4, 10, 6, 1, 3, "claude"), (q.Used, q.Limit, q.Remaining, q.CostQuick, q.CostDetailed, q.Model));
        Assert.Equal(new DateTimeOffset(2025, 6, 2, 0, 0, 0, TimeSpan.Zero), q.ResetsAt);

        var bad = ClaudeService.ReadQuota(JsonDocument.Parse("""{"costs":[1],"resets_at":"soon"}""").RootElement);
        Assert.Equal((0, 0, 0, (DateTimeOffset?)null), (bad.Used, bad.CostQuick, bad.CostDetailed, bad.ResetsAt));
        Assert.Equal(0, ClaudeService.ReadQuota(null).Limit);
    }
}
