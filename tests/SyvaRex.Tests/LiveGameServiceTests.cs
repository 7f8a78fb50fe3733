using System.Net;
using System.Text.Json;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

public class LiveGameServiceTests
{
    /// <summary>Sert le document de partie donné (null = jeu injoignable) et la liste des versions Data Dragon.</summary>
    private sealed class FakeGame(string? game) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            string? body = request.RequestUri!.AbsolutePath.EndsWith("versions.json") ? "[\"15.1.1\"]" : game;
            if (body == null) throw new HttpRequestException("connexion refusée");
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body) });
        }
    }

    private static Task Load(string? game)
    {
        LiveGameService.HttpHandlerOverride = new FakeGame(game);
        return LiveGameService.RefreshCache();
    }

    private static string Player(string name, string team, string champion, string raw, string position, int level,
                                 int itemGold, string spell2 = "SummonerDot") => $$"""
        {"riotId":"{{name}}#EUW","riotIdGameName":"{{name}}","team":"{{team}}","championName":"{{champion}}",
         "rawChampionName":"game_character_displayname_{{raw}}","position":"{{position}}","level":{{level}},"isDead":false,
         "items":[{"price":{{itemGold}},"count":1}],"scores":{"kills":3,"deaths":1,"assists":2},
         "summonerSpells":{"summonerSpellOne":{"displayName":"Flash","rawDisplayName":"GeneratedTip_SummonerSpell_SummonerFlash_DisplayName"},
                           "summonerSpellTwo":{"displayName":"x","rawDisplayName":"GeneratedTip_SummonerSpell_{{spell2}}_DisplayName"} } }
        """;

    private static string Kill(string name, double time, string killer, string extra = "") =>
        $$"""{"EventName":"{{name}}","EventTime":{{time}},"KillerName":"{{killer}}"{{extra}}}""";

    private static readonly string Game = $$"""
        {"activePlayer":{"riotId":"Moi#EUW","riotIdGameName":"Moi","level":11,
                         "championStats":{"attackDamage":100,"abilityPower":50},
                         "abilities":{"Q":{"abilityLevel":5},"W":{"abilityLevel":1},"E":{"abilityLevel":2},"R":{"abilityLevel":2} } },
         "allPlayers":[
           {{Player("Moi", "ORDER", "Ahri", "Ahri", "MIDDLE", 11, 3000)}},
           {{Player("Allie", "ORDER", "Garen", "Garen", "TOP", 10, 2500)}},
           {{Player("Zz", "CHAOS", "Zed", "Zed", "MIDDLE", 12, 4200, "S12_SummonerTeleportUpgrade")}},
           {{Player("Wu", "CHAOS", "Wukong", "MonkeyKing", "TOP", 9, 2000)}}],
         "events":{"Events":[
           {{Kill("DragonKill", 400, "Moi", ",\"DragonType\":\"Fire\"")}}, {{Kill("DragonKill", 700, "Allie", ",\"DragonType\":\"Water\"")}},
           {{Kill("DragonKill", 1000, "Moi", ",\"DragonType\":\"Water\"")}}, {{Kill("DragonKill", 1300, "Zz", ",\"DragonType\":\"Water\"")}},
           {{Kill("DragonKill", 1350, "Moi", ",\"DragonType\":\"Water\"")}},
           {{Kill("HordeKill", 500, "Zz")}}, {{Kill("HordeKill", 510, "Wu")}}, {{Kill("HordeKill", 520, "Zz")}}, {{Kill("HordeKill", 530, "Moi")}},
           {{Kill("HeraldKill", 900, "Allie")}}, {{Kill("BaronKill", 1250, "Wu")}},
           {"EventName":"InhibKilled","EventTime":1100,"InhibKilled":"Barracks_T1_L1"},
           {"EventName":"InhibKilled","EventTime":1400,"InhibKilled":"Barracks_T2_C1"},
           {"EventName":"TurretKilled","EventTime":1420,"TurretKilled":"Turret_T1_C_01_A"},
           {"EventName":"TurretKilled","EventTime":1430,"TurretKilled":"Turret_T2_L_03_A"},
           {{Kill("DragonKill", 1460, "Minion_T100L0S0N0", ",\"DragonType\":\"Elder\"")}},
           {{Kill("DragonKill", 1480, "Allie", ",\"DragonType\":\"Elder\"")}}]},
         "gameData":{"gameTime":1500.5,"mapTerrain":"Ocean"} }
        """;

    [Fact]
    public async Task ReadsTheGameThenClearsItWhenTheGameIsGone()
    {
        await Load(Game);
        Assert.Equal(1500.5, LiveGameService.GetGameTime());
        Assert.Equal(("Ahri", "ORDER", "MIDDLE"), (LiveGameService.GetLocalPlayerChampion(),
            LiveGameService.GetLocalPlayerTeam(), LiveGameService.GetLocalPlayerPosition()));
        Assert.Equal(new[] { 5, 1, 2, 2 }, LiveGameService.GetAbilityLevels());
        Assert.Equal(40, LiveGameService.GetActivePlayerData()!.BonusAD);   // 100 − AD de base par défaut (60)
        Assert.Equal("CHAOS", LiveGameService.GetTeamFromPlayerList(LiveGameService.GetCachedPlayerList()!, "Zz"));

        await Load(null);
        Assert.Equal(0, LiveGameService.GetGameTime());
        Assert.Null(LiveGameService.GetCachedEventData());
        Assert.Null(LiveGameService.GetActivePlayerData());
        Assert.Empty(await LiveGameService.GetEnemyPlayers());
    }

    [Fact]
    public async Task CountsObjectivesPerTeamAndGivesTheLastKillsWithTheKillerTeam()
    {
        await Load(Game);
        var o = LiveGameService.GetTeamObjectives();
        Assert.Equal(new LiveGameService.TeamObjectiveCounts(4, true, 1, 0, 0, 1), o.Ally);
        Assert.Equal(new LiveGameService.TeamObjectiveCounts(1, false, 0, 1, 1, 0), o.Enemy);
        Assert.Equal((1250.0, "CHAOS"), LiveGameService.GetLastBaronKill());
        Assert.Equal((1480.0, "ORDER"), LiveGameService.GetLastElderKill());
        Assert.Equal(1480.0, LiveGameService.GetLastDragonKillTime());   // l'Ancien compte
        Assert.Equal(4, LiveGameService.GetVoidgrubKillCount());
        Assert.Equal("Elder", LiveGameService.GetCurrentDragonInfo()!.Element);   // âme acquise
        Assert.Equal(new LiveGameService.TeamLevelsData(21, 21), LiveGameService.GetTeamLevels());
        Assert.Equal(105.5, LiveGameService.GetTimeLeft(1250, 356, 1500.5));
        Assert.Null(LiveGameService.GetTimeLeft(null, 360, 1500.5));
    }

    [Fact]
    public async Task DownedInhibitorsAndNexusTurretsUntilTheyRespawn()
    {
        await Load(Game);
        var inhib = Assert.Single(LiveGameService.GetDownedInhibitors());   // celui de 1100 est revenu à 1400
        Assert.Equal(new LiveGameService.DownedInhib("CHAOS_Mid", "CHAOS", 1700), inhib);
        var turret = Assert.Single(LiveGameService.GetDownedNexusTurrets());
        Assert.Equal(("ORDER_P4", "ORDER", 1600.0), (turret.Key, turret.Team, turret.RespawnAt));
    }

    [Fact]
    public async Task GoldDifferencePerLaneFromItemPrices()
    {
        await Load(Game);
        var gold = LiveGameService.GetGoldDiff();
        Assert.Equal(5500 - 6200, gold.TeamDiff);
        Assert.Equal(new[] { ("TOP", 500), ("MIDDLE", -1200) }, gold.Lanes.Select(l => (l.Position, l.Diff)));
        Assert.Equal(("MIDDLE", 3000, 4200), (gold.MyLane!.Position, gold.MyLane.AllyGold, gold.MyLane.EnemyGold));
    }

    [Fact]
    public async Task EnemyPlayersWithDataDragonKeysAndSummonerCooldowns()
    {
        await Load(Game);
        var enemies = await LiveGameService.GetEnemyPlayers();
        Assert.Equal(new[] { "Zed", "MonkeyKing" }, enemies.Select(e => e.ChampionKey));
        Assert.Equal("https://ddragon.leagueoflegends.com/cdn/15.1.1/img/champion/MonkeyKing.png", enemies[1].ChampionIconPath);
        Assert.Equal((300, 360), (enemies[0].Spell1.Cooldown, enemies[0].Spell2.Cooldown));   // Flash, TP amélioré
        Assert.EndsWith("/img/spell/SummonerTeleport.png", enemies[0].Spell2.IconPath);
        var zed = LiveGameService.GetEnemyTargets()[0];
        Assert.Equal(("Zed", 4200, 12, 3, 1, 2), (zed.Champion, zed.EstimatedGold, zed.Level, zed.Kills, zed.Deaths, zed.Assists));
    }

    [Theory]
    [InlineData("Wukong", "MonkeyKing", "wukong")]
    [InlineData("Kai'Sa", "Kaisa", "kaisa")]
    [InlineData("Rek'Sai", "RekSai", "reksai")]
    [InlineData("Dr. Mundo", "DrMundo", "drmundo")]
    [InlineData("Nunu & Willump", "Nunu", "nunuwillump")]
    public void ChampionNamesToDataDragonIdsAndComparisonKeys(string name, string id, string key)
    {
        Assert.Equal(id, LiveGameService.NormalizeChampionName(name));
        Assert.Equal(key, LiveGameService.ChampionKey(name));
    }

    [Fact]
    public void LaneOpponentBySamePositionThenSameRank()
    {
        var enemies = new[] { "TOP", "JUNGLE", "MIDDLE" };
        Assert.Equal(2, LiveGameService.LaneOpponentIndex("MIDDLE", 0, enemies));
        Assert.Equal(1, LiveGameService.LaneOpponentIndex("UTILITY", 1, enemies));
        Assert.Equal(0, LiveGameService.LaneOpponentIndex("", 4, enemies));
        Assert.Equal(-1, LiveGameService.LaneOpponentIndex("TOP", 0, []));
    }

    [Fact]
    public void SpellsFromMerakiData()
    {
        string Ability(string leveling) => $$"""[{"name":"n","cooldown":{"modifiers":[{"values":[9,8,7],"units":["","",""]}]},"effects":[{"leveling":[{{leveling}}]}]}]""";
        const string damage = """{"attribute":"Magic Damage","modifiers":[{"values":[40,65,90],"units":["","",""]},{"values":[45,45,45],"units":["% AP","% AP","% AP"]}]}""";
        using var doc = JsonDocument.Parse($$"""{"abilities":{"P":{{Ability("")}},"Q":{{Ability(damage)}},"W":{{Ability(damage)}},"E":{{Ability(damage)}},"R":{{Ability(damage)}} } }""");

        var spells = LiveGameService.SpellsFrom(doc.RootElement)!;
        Assert.Equal("PQWER", string.Concat(spells.Select(s => s.Id)));
        Assert.Equal(65 + 0.45 * 100, spells[1].GetDamage(2, ap: 100, ad: 0, bonusAD: 0, maxHP: 0), 6);
        Assert.Equal(("@AbilityPower@", 0.45), spells[1].Ratios.Single());
        Assert.Equal(8, spells[1].GetCooldown(2, 0));
        Assert.Equal(0, spells[0].GetDamage(1, 100, 100, 0, 0));
    }
}
