using System.Text.Json;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Xunit;
using static Logiciel_Assistant_LOL.Services.SpectatorLookupService;

namespace SyvaRex.Tests;

public class LiveRanksTests
{
    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement;

    private static string Player(string name, string team, string champion, string raw, string position) => $$"""
        {"riotId":"{{name}}#EUW","riotIdGameName":"{{name}}","team":"{{team}}","championName":"{{champion}}",
         "rawChampionName":"game_character_displayname_{{raw}}","position":"{{position}}"}
        """;

    private static LiveComposition Composition(params (string Key, TeamSide Side)[] rows)
    {
        var c = new LiveComposition();
        foreach (var (key, side) in rows)
            (side == TeamSide.Order ? c.Order : c.Chaos).Add(new LivePlayerRow { ChampionKey = key, Side = side });
        return c;
    }

    private static LiveParticipant Participant(string puuid, int teamId, int championId) =>
        new() { Puuid = puuid, RiotId = puuid + "#EUW", TeamId = teamId, ChampionId = championId };

    private static readonly Dictionary<int, string> Keys = new() { [86] = "Garen", [62] = "MonkeyKing", [103] = "Ahri" };
    private static Task<string?> Resolve(int id) => Task.FromResult(Keys.TryGetValue(id, out var k) ? k : null);

    [Fact]
    public void CompositionSplitsTheTeamsAndMarksTheLocalPlayer()
    {
        var players = Json($"[{Player("Moi", "ORDER", "Ahri", "Ahri", "MIDDLE")},{Player("Wu", "CHAOS", "Wukong", "MonkeyKing", "TOP")}," +
                           $"{Player("Zz", "CHAOS", "Zed", "Zed", "")},{Player("Spec", "NEUTRAL", "Lux", "Lux", "")}]");
        var c = LiveCompositionBuilder.Build(players, "Moi", "CLASSIC", "15.1.1");

        var me = Assert.Single(c.Order);
        Assert.True(me.IsLocal);
        Assert.Equal(TeamSide.Order, c.LocalSide);
        Assert.Equal(("Ahri", "MIDDLE", "MID", "Moi#EUW"), (me.ChampionKey, me.Position, me.PositionLabel, me.SummonerName));
        Assert.Equal("https://ddragon.leagueoflegends.com/cdn/15.1.1/img/champion/Ahri.png", me.ChampionIconUri);
        Assert.Equal(new[] { "MonkeyKing", "Zed" }, c.Chaos.Select(r => r.ChampionKey));
        Assert.All(c.Chaos, r => Assert.False(r.IsLocal));
        Assert.Equal(TeamSide.Unknown, Assert.Single(c.Unknown).Side);
        Assert.Equal((4, "CLASSIC"), (c.Count, c.GameMode));

        // Sans joueur local reconnu, le côté reste inconnu ; sans version, pas d'icône.
        var anonymous = LiveCompositionBuilder.Build(players, "", "ARAM", "");
        Assert.Equal(TeamSide.Unknown, anonymous.LocalSide);
        Assert.Equal("", anonymous.Order[0].ChampionIconUri);
    }

    [Fact]
    public void LookupMapsTheLiveGameAndEachFailure()
    {
        var ok = MapLookup(200, Json("""
            {"requested_puuid":"p1","in_game":true,"game":{"gameId":7012345678},
             "participants":[{"puuid":"p1","riotId":"Moi#EUW","teamId":100,"championId":103,"bot":false},
                             {"puuid":"","riotId":"","teamId":200,"championId":86,"bot":true}]}
            """));
        Assert.Equal((LiveLookupOutcome.InGame, 7012345678L, "p1"), (ok.Outcome, ok.GameId, ok.RequestedPuuid));
        Assert.Equal(2, ok.Participants.Count);
        Assert.Equal(("Moi#EUW", 100, 103, false), (ok.Participants[0].RiotId, ok.Participants[0].TeamId, ok.Participants[0].ChampionId, ok.Participants[0].Bot));
        Assert.True(ok.Participants[1].Bot);

        Assert.Equal(LiveLookupOutcome.NotInGame, MapLookup(200, Json("""{"in_game":false}""")).Outcome);
        var network = MapLookup(0, null);
        Assert.Equal((LiveLookupOutcome.Network, 0), (network.Outcome, network.HttpStatus));
        var limited = MapLookup(429, Json("""{"retry_after_s":12}"""));
        Assert.Equal((LiveLookupOutcome.RateLimited, (int?)12), (limited.Outcome, limited.RetryAfterS));
        Assert.Equal(LiveLookupOutcome.RiotBusy, MapLookup(503, Json("""{"reason":"riot_busy"}""")).Outcome);
        var quota = MapLookup(503, Json("""{"reason":"quota_exceeded","resets_in":5400}"""));
        Assert.Equal((LiveLookupOutcome.QuotaExceeded, (int?)5400), (quota.Outcome, quota.ResetsInS));
        Assert.Equal(LiveLookupOutcome.Disabled, MapLookup(403, null).Outcome);
        Assert.Equal(LiveLookupOutcome.NotFound, MapLookup(404, null).Outcome);
        Assert.Equal(LiveLookupOutcome.ServerError, MapLookup(500, Json("{}")).Outcome);
    }

    [Fact]
    public void RankPrefersSoloThenFlexAndNeedsATier()
    {
        var solo = MapRank(201, Json("""
            {"entries":[{"queueType":"RANKED_FLEX_SR","tier":"DIAMOND","rank":"I","lp":10,"wins":1,"losses":1},
                        {"queueType":"RANKED_SOLO_5x5","tier":"GOLD","rank":"II","lp":55,"wins":30,"losses":20}]}
            """));
        Assert.Equal((LiveRankStatus.Ranked, "GOLD", "II", 55, 60), (solo.Status, solo.Tier, solo.Division, solo.Lp, solo.WinratePct));
        Assert.Equal("55 LP · 60 % WR", solo.Detail);

        var flex = MapRank(200, Json("""
            {"entries":[{"queueType":"RANKED_SOLO_5x5","tier":""},{"queueType":"RANKED_FLEX_SR","tier":"SILVER","rank":"IV"}]}
            """));
        Assert.Equal(("SILVER", "IV"), (flex.Tier, flex.Division));
        Assert.Equal(LiveRankStatus.Unranked, MapRank(200, Json("""{"entries":[]}""")).Status);
        Assert.Equal(LiveRankStatus.Unavailable, MapRank(404, Json("{}")).Status);
        Assert.Equal(LiveRankStatus.Unavailable, MapRank(200, null).Status);
    }

    [Fact]
    public void SidesStatesAndMessages()
    {
        Assert.Equal(new[] { TeamSide.Order, TeamSide.Chaos, TeamSide.Unknown }, new[] { 100, 200, 300 }.Select(SideFromTeamId));
        Assert.Equal(LiveRanksUiState.Ready, StateFor(LiveLookupOutcome.InGame));
        Assert.Equal(LiveRanksUiState.CustomGame, StateFor(LiveLookupOutcome.NotInGame));
        Assert.Equal(LiveRanksUiState.ComingSoon, StateFor(LiveLookupOutcome.Disabled));
        Assert.Equal(LiveRanksUiState.Unavailable, StateFor(LiveLookupOutcome.RateLimited));

        var d = Loc.I.T.Light.LiveGame.Ranks;
        Assert.Equal(d.CustomGame, MessageFor(LiveRanksUiState.CustomGame));
        Assert.Equal(d.NotAttributable, MessageFor(LiveRanksUiState.NotAttributable));
        Assert.Equal("", MessageFor(LiveRanksUiState.Ready));
        Assert.Equal(d.Unavailable, MessageFor(LiveRanksUiState.Unavailable));
        Assert.Equal(string.Format(d.RetryIn, "12 s"), MessageFor(LiveRanksUiState.Unavailable, retryAfterS: 12, resetsInS: 5400));
        Assert.Equal(string.Format(d.RetryIn, "1 h"), MessageFor(LiveRanksUiState.Unavailable, resetsInS: 5400));
        Assert.Equal(string.Format(d.RetryIn, "3 min"), MessageFor(LiveRanksUiState.Unavailable, resetsInS: 180));
    }

    [Fact]
    public async Task RankJoinPairsEachChampionAndSideOrAssignsNothing()
    {
        var c = Composition(("Ahri", TeamSide.Order), ("Garen", TeamSide.Chaos));
        var participants = new[] { Participant("p1", 100, 103), Participant("p2", 200, 86) };
        var plan = await PlanRankJoinAsync(c, participants, Resolve);
        Assert.Equal(RankJoinVerdict.Ok, plan.Verdict);
        var gold = new LiveRank { Status = LiveRankStatus.Ranked, Tier = "GOLD" };
        Assert.Equal(2, ApplyRankJoin(plan, new Dictionary<string, LiveRank> { ["p1"] = gold }));
        Assert.Equal(("p1#EUW", gold), (c.Order[0].ServerRiotId, c.Order[0].Rank));
        Assert.Equal(("p2#EUW", LiveRankStatus.Unavailable), (c.Chaos[0].ServerRiotId, c.Chaos[0].Rank.Status));

        // Même champion des deux côtés : le côté suffit à distinguer.
        var mirror = Composition(("Garen", TeamSide.Order), ("Garen", TeamSide.Chaos));
        Assert.Equal(RankJoinVerdict.Ok, (await PlanRankJoinAsync(mirror, new[] { Participant("a", 100, 86), Participant("b", 200, 86) }, Resolve)).Verdict);

        // Deux lignes du même champion du même côté : aucune attribution.
        var twice = Composition(("Garen", TeamSide.Order), ("Garen", TeamSide.Order));
        var ambiguous = await PlanRankJoinAsync(twice, new[] { Participant("a", 100, 86), Participant("b", 100, 62) }, Resolve);
        Assert.Equal(RankJoinVerdict.AmbiguousComposition, ambiguous.Verdict);
        Assert.Equal(0, ApplyRankJoin(ambiguous, new Dictionary<string, LiveRank> { ["a"] = gold }));
        Assert.All(twice.Order, r => Assert.Equal(LiveRankStatus.Pending, r.Rank.Status));

        Assert.Equal(RankJoinVerdict.PayloadMismatch,
            (await PlanRankJoinAsync(c, new[] { Participant("p1", 100, 103), Participant("p2", 200, 62) }, Resolve)).Verdict);
        Assert.Equal(RankJoinVerdict.KeysUnresolved, (await PlanRankJoinAsync(c, new[] { Participant("x", 100, 999) }, Resolve)).Verdict);
        Assert.Equal(RankJoinVerdict.KeysUnresolved,
            (await PlanRankJoinAsync(c, participants, _ => throw new HttpRequestException("DDragon"))).Verdict);
        Assert.Equal(RankJoinVerdict.NothingToJoin, (await PlanRankJoinAsync(c, Array.Empty<LiveParticipant>(), Resolve)).Verdict);
    }

    [Fact]
    public void TiersAreTranslatedWithTheirDivisionUnderMaster()
    {
        Assert.Equal("Or II", LolTiers.Format("gold", "II"));
        Assert.Equal("Maître", LolTiers.Format("MASTER", "I"));
        Assert.Equal("Challenger", LolTiers.Format("CHALLENGER", "I"));
        Assert.Equal("Émeraude", LolTiers.Format("EMERALD", ""));
        Assert.Equal("UNKNOWN IV", LolTiers.Format("UNKNOWN", "IV"));
        Assert.Equal("#E4A800", LolTiers.Color("Gold"));
        Assert.Equal(LolTiers.FallbackColor, LolTiers.Color(""));
        Assert.Equal("Or II", new LiveRank { Status = LiveRankStatus.Ranked, Tier = "GOLD", Division = "II" }.Label);
    }
}
