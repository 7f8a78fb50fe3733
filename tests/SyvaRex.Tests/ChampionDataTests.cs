using System.Text.Json;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

// ChampionService's list is static: tests seed it through TestState.With (tests run one after another).
public class ChampionDataTests
{
    private static void WithChampions(Action test, params ChampionData[] champions)
        => TestState.With(ChampionService.Champions, test, champions);

    [Fact]
    public void GetByNameMatchesNameOrIdAndSearchFiltersByName()
    {
        var wukong = new ChampionData { Id = "MonkeyKing", Name = "Wukong", Tags = new() { "Fighter", "Tank" } };
        var kaisa = new ChampionData { Id = "Kaisa", Name = "Kai'Sa", Tags = new() { "Marksman" } };
        WithChampions(() =>
        {
            Assert.Same(wukong, ChampionService.GetByName("monkeyking"));
            Assert.Same(kaisa, ChampionService.GetByName("KAI'SA"));
            Assert.Null(ChampionService.GetByName("Kaisa2"));
            Assert.Equal(new[] { kaisa }, ChampionService.Search("i'sa"));
            Assert.Same(ChampionService.Champions, ChampionService.Search(" "));

            // Classify(name) takes the tags of the champion list.
            var profile = ChampionClassifier.Classify("Wukong");
            Assert.Equal(DamageClass.Ad, profile.Damage);
            Assert.True(profile.IsFrontline);
            Assert.True(profile.IsInvisible);
            Assert.Equal(DamageClass.Unknown, ChampionClassifier.Classify("Inconnu").Damage);
        }, wukong, kaisa);
    }

    [Theory]
    [InlineData("Ezreal", "Mage,Marksman", DamageClass.Mixed)]
    [InlineData("Lux", "Mage,Support", DamageClass.Ap)]
    [InlineData("Akali", "Assassin", DamageClass.Ap)]
    [InlineData("Zed", "Assassin", DamageClass.Ad)]
    [InlineData("Braum", "Support,Tank", DamageClass.Tank)]
    [InlineData("Bard", "Support", DamageClass.Unknown)]
    public void ClassifyDerivesTheDamageFromTheTags(string name, string tags, DamageClass expected)
        => Assert.Equal(expected, ChampionClassifier.Classify(name, tags.Split(',')).Damage);

    [Fact]
    public void ClassifyTakesTheSupplementFlagsOnlyForKnownChampions()
    {
        var nami = ChampionClassifier.Classify("nami", new[] { "Support", "Mage" });
        Assert.Equal((true, true, false, false), (nami.HasHeal, nami.HasCc, nami.HasEngage, nami.IsInvisible));
        var garen = ChampionClassifier.Classify("Garen", new[] { "Fighter", "Tank" });
        Assert.Null(garen.HasCc);
        Assert.True(garen.IsFrontline);
    }

    [Fact]
    public void VersionsParseWithTheSeasonOffset()
    {
        Assert.True(ChampionDataService.TryParseDDragonVersion("14.11.1", out int season, out int patch));
        Assert.Equal((24, 11), (season, patch));
        Assert.True(ChampionDataService.TryParseDataPatch("24.9", out season, out patch));
        Assert.Equal((24, 9), (season, patch));
        Assert.False(ChampionDataService.TryParseDataPatch("14.9", out _, out _));   // implausible season
        Assert.False(ChampionDataService.TryParseDDragonVersion("lolpatch_7.20", out _, out _));
        Assert.False(ChampionDataService.TryParseDDragonVersion("14", out _, out _));
    }

    [Fact]
    public void CompareCountsThePatchesBehind()
    {
        var upToDate = ChampionDataService.Compare("14.11.1", "14.11.1", dataIsDDragonFormat: true, fromOverride: true);
        Assert.Equal((ChampionDataFreshness.UpToDate, 0, false, true),
            (upToDate.State, upToDate.PatchesBehind, upToDate.Approximate, upToDate.FromOverride));

        var stale = ChampionDataService.Compare("24.8", "14.11.1", dataIsDDragonFormat: false, fromOverride: false);
        Assert.Equal((ChampionDataFreshness.Stale, 3, true), (stale.State, stale.PatchesBehind, stale.Approximate));

        Assert.Equal(-1, ChampionDataService.Compare("13.24.1", "14.1.1", true, false).PatchesBehind);
        Assert.Equal(ChampionDataFreshness.Unknown, ChampionDataService.Compare("", "14.1.1", false, false).State);
    }
}

public class PatchNotesTests
{
    [Theory]
    [InlineData("Buff", "buff")]
    [InlineData(" NERF ", "nerf")]
    [InlineData("Rework", "refonte")]
    [InlineData("changement", "ajustement")]
    [InlineData(null, "ajustement")]
    public void NormalizeTypeGivesOneOfTheFourGroups(string? type, string expected)
        => Assert.Equal(expected, PatchNotesService.NormalizeType(type));

    [Fact]
    public void PatchesMapFromTheBackendRows()
    {
        const string json = """
        [{"id":17,"version":"14.11","title":"Patch 14.11","image_url":"https://x/b.jpg","published_at":"2024-05-29T10:00:00+00:00",
          "summary_jsonb":{"subtitle":"Mi-saison","highlights":["Mages"],"counts":{"champions":1,"items":1,"runes":0,"systeme":0},
            "champions":[{"name":"Wukong","type":"buff","description":"d","ddragon_key":"MonkeyKing",
              "changes":[{"label":"Dégâts","spell":"Q","before":"20","after":"30"}]}],
            "items":[{"name":"Trinité","type":"nerf","ddragon_id":3078,"changes":[]}]}}]
        """;
        var patches = PatchNotesService.ParsePatches(JsonDocument.Parse(json).RootElement);

        var p = Assert.Single(patches);
        Assert.Equal(("14.11", "Patch 14.11", "https://x/b.jpg"), (p.Version, p.Title, p.ImageUrl));
        Assert.True(p.PublishedAt.HasValue);
        Assert.Equal(("Mi-saison", 1), (p.Summary.Subtitle, p.Summary.Counts.Champions));
        var champ = Assert.Single(p.Summary.Champions);
        Assert.Equal("MonkeyKing", champ.DdragonKey);
        Assert.Equal(("Q", "20", "30"), (champ.Changes[0].Spell, champ.Changes[0].Before, champ.Changes[0].After));
        Assert.Equal(3078, p.Summary.Items[0].DdragonId);
        Assert.Empty(p.Summary.Runes);

        Assert.Empty(PatchNotesService.ParsePatches(JsonDocument.Parse("""{"error":"x"}""").RootElement));
        Assert.Empty(PatchNotesService.ParsePatches(null));
    }
}
