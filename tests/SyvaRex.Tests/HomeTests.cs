using System.Text.Json;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Logiciel_Assistant_LOL.Views;
using Xunit;
using static Logiciel_Assistant_LOL.Services.RiotService;
using K = Logiciel_Assistant_LOL.Views.MatchBadges.Kind;

namespace SyvaRex.Tests;

public class HomeTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("home").FullName;

    public void Dispose()
    {
        TrackedAccountService.StoreDirOverride = null;
        AccountService.StorePathOverride = null;
        Directory.Delete(_dir, true);
    }

    private static PostGameParticipant P(string team, int k, int d, int a, int dmg, int gold, int vision, int cs,
        int taken, int wardsKilled = 0, int triples = 0) => new()
    {
        TeamId = team, Win = team == "100", Kills = k, Deaths = d, Assists = a, TotalDamage = dmg, Gold = gold,
        VisionScore = vision, CS = cs, TotalDamageTaken = taken, WardsKilled = wardsKilled, TripleKills = triples,
    };

    [Fact]
    public void BadgesGoToTheBestOfEachTeamAndTheTopOfEachCategory()
    {
        var a = P("100", 10, 1, 5, 30000, 15000, 20, 200, 20000, wardsKilled: 3, triples: 1);
        var b = P("100", 2, 3, 8, 10000, 9000, 40, 50, 15000);
        var c = P("200", 15, 5, 2, 25000, 13000, 10, 220, 30000);
        var d = P("200", 1, 8, 3, 8000, 7000, 15, 30, 10000);
        var match = new PostGameMatch { AllParticipants = { a, b, c, d } };

        var badges = MatchBadges.Compute(match);

        HashSet<K> Of(PostGameParticipant p) => badges[p].Select(x => x.Kind).ToHashSet();
        Assert.Equal(new HashSet<K> { K.Mvp, K.TopDamage, K.Gold, K.Cleaner, K.Triple }, Of(a));
        Assert.Equal(new HashSet<K> { K.Vision }, Of(b));
        Assert.Equal(new HashSet<K> { K.Ace, K.TopKills, K.Farm, K.Tank, K.Kills15 }, Of(c));
        Assert.Empty(Of(d));
        Assert.Empty(MatchBadges.Compute(new PostGameMatch()));
    }

    [Fact]
    public void KdaAndKillParticipationRules()
    {
        Assert.Equal(7, new MatchSummary { Kills = 3, Deaths = 0, Assists = 4 }.KDA);
        Assert.Equal(3.5, new MatchSummary { Kills = 3, Deaths = 2, Assists = 4 }.KDA);
        Assert.Equal(0, new MatchSummary { Kills = 3, Assists = 4 }.KillParticipation);
        Assert.Equal(0.5, new MatchSummary { Kills = 3, Assists = 4, TeamKills = 14 }.KillParticipation);

        var a = P("100", 4, 0, 2, 0, 0, 0, 0, 0);
        var match = new PostGameMatch { AllParticipants = { a, P("100", 4, 1, 0, 0, 0, 0, 0, 0), P("200", 9, 1, 0, 0, 0, 0, 0, 0) } };
        Assert.Equal(0.75, match.KillParticipation(a));
        Assert.Equal(6, a.KDA);
        Assert.Equal("12:34", new PostGameEvent { TimestampMs = 754_000 }.TimeFormatted);
    }

    // Backend "riot-matches" pages, newest first: game i was played i hours before the first one.
    private static readonly DateTime First = new(2026, 6, 1, 12, 0, 0, DateTimeKind.Utc);

    private static Func<int, Task<JsonElement?>> Pages(int total, List<int> calls) => start =>
    {
        calls.Add(start);
        var games = Enumerable.Range(start, Math.Max(0, Math.Min(20, total - start))).Select(i => new
        {
            matchId = "EUW1_" + i, championName = "Ahri", kills = i, deaths = 2, assists = 1, items = new[] { 3078, 0, 6672 },
            trinket = 3340, gameCreation = new DateTimeOffset(First.AddHours(-i)).ToUnixTimeMilliseconds(),
        });
        return Task.FromResult<JsonElement?>(JsonSerializer.SerializeToElement(new { matches = games }));
    };

    [Fact]
    public async Task PagingStopsAtTheCountTheSeasonStartOrAShortPage()
    {
        var calls = new List<int>();
        var list = await PaginateAsync(Pages(100, calls), "15.1.1", 25, null);
        Assert.Equal(25, list.Count);
        Assert.Equal(new[] { 0, 20 }, calls);
        var g = list[3];
        Assert.Equal(("EUW1_3", 3, 3340), (g.MatchId, g.Kills, g.TrinketId));
        Assert.Equal(new[] { 3078, 6672 }, g.ItemIds);
        Assert.Equal("https://ddragon.leagueoflegends.com/cdn/15.1.1/img/champion/Ahri.png", g.IconUrl);
        Assert.Equal(First.AddHours(-3), g.GameDate.ToUniversalTime());

        calls.Clear();
        list = await PaginateAsync(Pages(100, calls), "v", 220, First.AddHours(-24.5));
        Assert.Equal(25, list.Count);
        Assert.Equal(new[] { 0, 20 }, calls);

        calls.Clear();
        Assert.Equal(30, (await PaginateAsync(Pages(30, calls), "v", 100, null)).Count);
        Assert.Equal(new[] { 0, 20 }, calls);
        Assert.Empty(await PaginateAsync(_ => Task.FromResult<JsonElement?>(null), "v", 10, null));
    }

    [Fact]
    public void TrackedAccountsArePersistedByRealPuuid()
    {
        TrackedAccountService.StoreDirOverride = _dir;
        TrackedAccountService.ReloadFromDisk();
        TrackedAccountService.AddOrUpdate(new TrackedAccount { RealPuuid = "PUUID-1", GameName = "Old", TagLine = "EUW" });
        TrackedAccountService.AddOrUpdate(new TrackedAccount { RealPuuid = "puuid-1", GameName = "New", TagLine = "" });
        TrackedAccountService.AddOrUpdate(new TrackedAccount { RealPuuid = "" });
        TrackedAccountService.AddOrUpdate(new TrackedAccount { RealPuuid = "PUUID-2", Name = "Smurf" });

        TrackedAccountService.ReloadFromDisk();
        Assert.Equal(new[] { "New#EUW", "Smurf" }, TrackedAccountService.All.Select(a => a.Label));

        TrackedAccountService.Remove("puuid-2");
        TrackedAccountService.ReloadFromDisk();
        Assert.Equal("PUUID-1", Assert.Single(TrackedAccountService.All).RealPuuid);

        // An unreadable file is kept aside before the next save replaces it.
        var file = Path.Combine(_dir, "tracked-accounts.json");
        File.WriteAllText(file, "{ not json");
        TrackedAccountService.ReloadFromDisk();
        TrackedAccountService.AddOrUpdate(new TrackedAccount { RealPuuid = "PUUID-3" });
        Assert.Equal("{ not json", File.ReadAllText(file + ".bak"));
    }

    [Fact]
    public void DetectedAccountsKeepTheirNamesAndRealPuuid()
    {
        var path = Path.Combine(_dir, "accounts.json");
        AccountService.StorePathOverride = path;
        AccountService.AddOrUpdate("lcu-key", "Summoner", "Game", "TAG");
        AccountService.AddOrUpdate("lcu-key", "", "", "");
        AccountService.SetRealPuuid("lcu-key", "real-puuid");

        var last = AccountService.GetLastUsed()!;
        Assert.Equal(("Game#TAG", "real-puuid"), (last.Label, last.RealPuuid));
        var saved = JsonSerializer.Deserialize<List<KnownAccount>>(File.ReadAllText(path))!.Single(a => a.Puuid == "lcu-key");
        Assert.Equal(("Summoner", "real-puuid"), (saved.DisplayName, saved.RealPuuid));
    }
}
