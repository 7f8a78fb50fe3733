using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

public class MatchUpTests
{
    [Fact]
    public void MatchUpsAreSavedAndReadBackWithRolesAndLevelsNormalized()
    {
        TestState.InTempConfig(dir =>
        {
            MatchUpService.Load();
            var kept = new MatchUp { Name = "Draft" };
            var removed = new MatchUp();
            MatchUpService.Add(kept);
            MatchUpService.Add(removed);
            MatchUpService.Update(new MatchUp
            {
                Id = kept.Id, Name = "Top lane",
                Allies = { new MatchUpChampion { Name = "Darius", Role = " top ", Level = 25 } },
                Enemies = { new MatchUpChampion { Name = "Teemo", Role = "bottom", Level = 19 } },
            });
            MatchUpService.Remove(removed.Id);
            Assert.StartsWith(dir, Directory.GetFiles(dir, "matchups.json", SearchOption.AllDirectories).Single());

            MatchUpService.Load();
            var back = Assert.Single(MatchUpService.MatchUps);
            Assert.Equal((kept.Id, "Top lane"), (back.Id, back.Name));
            Assert.Equal(("TOP", 20), (back.Allies[0].Role, back.Allies[0].Level));
            Assert.Equal((null, 18), (back.Enemies[0].Role, back.Enemies[0].Level));

            // An unreadable file is kept aside before the next save replaces it.
            var file = Directory.GetFiles(dir, "matchups.json", SearchOption.AllDirectories).Single();
            File.WriteAllText(file, "{ not json");
            MatchUpService.Load();
            Assert.Empty(MatchUpService.MatchUps);
            Assert.Equal("{ not json", File.ReadAllText(Path.ChangeExtension(file, ".corrupt.json")));
        });
    }

    // The backend client the app creates, against a local server answering the status and body of each case.
    [Theory]
    [InlineData(200, """{"analysis":"Trade at 3"}""", "Trade at 3")]
    [InlineData(200, """{"analysis":" "}""", "EmptyAnalysis")]
    [InlineData(429, """{"used":9,"limit":10,"remaining":1,"costs":{"quick":2}}""", "QuotaShortOne", 1, 2)]
    [InlineData(429, """{"used":10,"limit":10,"remaining":0,"costs":{"quick":2}}""", "QuotaExhausted", 10, 10)]
    [InlineData(401, "{}", "Unauthenticated")]
    [InlineData(502, "", "Unavailable")]
    [InlineData(500, "{}", "Unexpected")]
    public async Task AnalysisRepliesMapToWhatTheUserReads(int status, string body, string expected, int a = 0, int b = 0)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var server = new HttpListener { Prefixes = { url } };
        server.Start();
        _ = Task.Run(async () =>
        {
            var ctx = await server.GetContextAsync();
            ctx.Response.StatusCode = status;
            await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
            ctx.Response.Close();
        });
        SupabaseAuthService.SessionDirOverride = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));   // signed out
        _ = new WyrmBackendService(url, "anon", new SupabaseAuthService(url, "anon"));
        SupabaseAuthService.SessionDirOverride = null;

        var result = await ClaudeService.AnalyzeMatchUpAsync(new MatchUp(), advanced: false);

        var errors = Loc.I.T.Analysis.Errors;
        var text = typeof(AnalysisErrorsDict).GetProperty(expected)?.GetValue(errors) as string ?? expected;
        Assert.Equal(string.Format(text, a, b, errors.QuickLower), result.Text);
        Assert.Equal((text == expected, status == 429), (result.Success, result.OverQuota));
    }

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
