using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

// ItemBuildService keeps its builds in a static list: the tests seed it and take their builds back out.
// ItemBuildService has no storage override, so no test here calls a method that saves.
public class BuildsTests
{
    private static void WithBuilds(Action test, params ItemBuild[] builds) => TestState.With(ItemBuildService.Builds, test, builds);

    [Fact]
    public void ActiveBuildsAreTheChampionsActiveOnesInPriorityThenAgeOrder()
    {
        var t0 = new DateTime(2025, 1, 1);
        var second = new ItemBuild { Champion = "Kai'Sa", IsActive = true, Priority = 1, CreatedAt = t0 };
        var firstOld = new ItemBuild { Champion = "kaisa", IsActive = true, Priority = 0, CreatedAt = t0 };
        var firstNew = new ItemBuild { Champion = "KAISA", IsActive = true, Priority = 0, CreatedAt = t0.AddDays(1) };
        var inactive = new ItemBuild { Champion = "Kai'Sa", IsActive = false, Priority = 0, CreatedAt = t0.AddDays(-1) };
        var other = new ItemBuild { Champion = "Ahri", IsActive = true };
        var noChampion = new ItemBuild { Champion = "", IsActive = true };
        WithBuilds(() =>
        {
            Assert.Equal(new[] { firstOld, firstNew, second }, ItemBuildService.GetActiveBuildsForChampion("Kai'Sa"));
            Assert.Same(firstOld, ItemBuildService.GetTopBuildForChampion("kai sa"));
            Assert.Empty(ItemBuildService.GetActiveBuildsForChampion(""));

            // The group holds every build of the champion, inactive ones included, in rank order.
            var group = ItemBuildService.GetChampionGroup(second);
            Assert.Equal(new[] { inactive, firstOld, firstNew, second }, group);

            // Moving past either end of the group changes nothing.
            ItemBuildService.MoveInPriority(inactive.Id, -1);
            ItemBuildService.MoveInPriority(second.Id, +1);
            Assert.Equal(new[] { 0, 0, 0, 1 }, group.Select(b => b.Priority));
        }, second, firstOld, firstNew, inactive, other, noChampion);
    }

    [Fact]
    public void IconRulesRepairOldCdnUrlsWithAUsableVersion()
    {
        Assert.True(DDragonItemService.LooksLikeVersion("15.10.1"));
        Assert.False(DDragonItemService.LooksLikeVersion("latest"));
        Assert.False(DDragonItemService.LooksLikeVersion(""));
        Assert.Equal("https://ddragon.leagueoflegends.com/cdn/15.10.1/img/item/3078.png", DDragonItemService.IconUrlFor(3078, "15.10.1"));
        Assert.Equal($"https://ddragon.leagueoflegends.com/cdn/{DDragonItemService.FallbackVersion}/img/item/3078.png",
            DDragonItemService.IconUrlFor(3078, "latest"));
        Assert.Equal("", DDragonItemService.IconUrlFor(0, "15.10.1"));

        var broken = new BuildItem { Id = 3078, IconUrl = "https://ddragon.leagueoflegends.com/cdn/img/item/3078.png" };
        var fine = new BuildItem { Id = 1001, IconUrl = "https://ddragon.leagueoflegends.com/cdn/14.1.1/img/item/1001.png" };
        var build = new ItemBuild { Blocks = { new BuildBlock { Items = { broken, fine } } } };
        Assert.True(ItemBuildService.NormalizeIconUrls(build, "15.10.1"));
        Assert.Equal("https://ddragon.leagueoflegends.com/cdn/15.10.1/img/item/3078.png", broken.IconUrl);
        Assert.EndsWith("/14.1.1/img/item/1001.png", fine.IconUrl);
        Assert.False(ItemBuildService.NormalizeIconUrls(build, "15.10.1"));
    }

    [Fact]
    public void MergePlanPushesImportsAndLetsANewerRemoteWinOnlyOverSyncedBuilds()
    {
        var t = new DateTimeOffset(2025, 3, 1, 12, 0, 0, TimeSpan.Zero);
        var localOnly = new ItemBuild { Name = "local" };
        var synced = new ItemBuild { Name = "synced", IsSynced = true, RemoteUpdatedAt = t };
        var pending = new ItemBuild { Name = "pending", IsSynced = false, RemoteUpdatedAt = t };
        var upToDate = new ItemBuild { Name = "same", IsSynced = true, RemoteUpdatedAt = t };
        ItemBuild RemoteOf(ItemBuild l, DateTimeOffset at) => new() { Id = l.Id, Name = l.Name + " (remote)", RemoteUpdatedAt = at };
        var remoteOnly = new ItemBuild { Name = "remote" };
        var newer = RemoteOf(synced, t.AddMinutes(5));

        var plan = ItemBuildSyncService.PlanMerge(
            new[] { localOnly, synced, pending, upToDate },
            new[] { remoteOnly, newer, RemoteOf(pending, t.AddMinutes(5)), RemoteOf(upToDate, t) });

        Assert.Equal(new[] { localOnly }, plan.ToPush);
        Assert.Equal(new[] { remoteOnly }, plan.ToImport);
        Assert.Equal(new[] { (synced, newer) }, plan.ToUpdate);
        Assert.False(ItemBuildSyncService.PlanMerge(new[] { upToDate }, new[] { RemoteOf(upToDate, t) }).HasWork);
    }

    [Fact]
    public void MergeKeepsLocalIdentityAndTakesRemoteContent()
    {
        var local = new ItemBuild
        {
            Name = "old", Champion = "Ahri", CreatedAt = new DateTime(2024, 5, 1), IsActive = true,
            Creator = "Zed", IsFromWorkshop = true, Priority = 2, IsSynced = false,
        };
        var remote = new ItemBuild
        {
            Id = local.Id, Name = "new", Champion = "Lux", Priority = 0, CreatedAt = new DateTime(2020, 1, 1),
            Blocks = { new BuildBlock { Title = "Start" } },
            Runes = new RunePage { Shards = new() { 5008, 5008, 5011 } },
            RemoteUpdatedAt = new DateTimeOffset(2025, 3, 1, 0, 0, 0, TimeSpan.Zero),
        };

        var merged = ItemBuildSyncService.MergeRemoteInto(local, remote);

        Assert.Equal((local.Id, local.CreatedAt, true, "Zed", true), (merged.Id, merged.CreatedAt, merged.IsActive, merged.Creator, merged.IsFromWorkshop));
        Assert.Equal(("new", "Lux", 0), (merged.Name, merged.Champion, merged.Priority));
        Assert.Same(remote.Blocks, merged.Blocks);
        Assert.Same(remote.Runes, merged.Runes);
        Assert.True(merged.IsSynced);
        Assert.Equal(remote.RemoteUpdatedAt, merged.RemoteUpdatedAt);
    }

    private static RunePage Page(int secondaryTree = 8100, int[]? shards = null) => new()
    {
        Primary = new RunePrimary { Tree = 8000, Keystone = 8005, Perks = new() { 9111, 9104, 8014 } },
        Secondary = new RuneSecondary { Tree = secondaryTree, Perks = new() { 8139, 8135 } },
        Shards = shards?.ToList() ?? new() { 5005, 5008, 5011 },
    };

    [Fact]
    public void RunePageExportsNinePerksOnlyWhenComplete()
    {
        Assert.Equal(new[] { 8005, 9111, 9104, 8014, 8139, 8135, 5005, 5008, 5011 }, Page().ToSelectedPerkIds());

        var sameTree = Page(secondaryTree: 8000);
        var twoShards = Page(shards: [5005, 5008]);
        var noSecondary = Page();
        noSecondary.Secondary = null;
        var zeroPerk = Page();
        zeroPerk.Primary!.Perks[1] = 0;
        foreach (var page in new[] { sameTree, twoShards, noSecondary, zeroPerk })
        {
            Assert.False(page.IsComplete);
            Assert.Throws<InvalidOperationException>(() => page.ToSelectedPerkIds());
        }
    }

    [Fact]
    public void RuneTreesAreBuiltFromDDragonOrFromTheClientPerks()
    {
        const string ddragon = """
        [{"id":8100,"key":"Domination","icon":"perk-images/Styles/7200_Domination.png","name":"Domination",
          "slots":[{"runes":[{"id":8112,"key":"Electrocute","icon":"perk-images/Styles/Domination/Electrocute/Electrocute.png","name":"Électrocution"}]},
                   {"runes":[{"id":8126,"icon":"a.png","name":"Coup bas"},{"id":8139,"icon":"b.png","name":"Goût du sang"}]}]}]
        """;
        var tree = Assert.Single(RuneDataService.ParseDDragon(ddragon));
        Assert.Equal((8100, "Domination", "https://ddragon.leagueoflegends.com/cdn/img/perk-images/Styles/7200_Domination.png"),
            (tree.Id, tree.Name, tree.IconUrl));
        Assert.Equal(new[] { 8112 }, tree.Slots[0].Runes.Select(r => r.Id));
        Assert.Equal("https://ddragon.leagueoflegends.com/cdn/img/perk-images/Styles/Domination/Electrocute/Electrocute.png", tree.Slots[0].Runes[0].IconUrl);
        Assert.Equal(new[] { "Coup bas", "Goût du sang" }, tree.Slots[1].Runes.Select(r => r.Name));

        const string styles = """
        [{"id":8200,"name":"Sorcellerie","iconPath":"/lol-game-data/assets/v1/perk-styles/Styles/7202_Sorcery.png",
          "slots":[{"type":"kKeyStone","perks":[8214]},{"type":"kMixedRegularSplashable","perks":[8224,9999]},{"type":"kStatMod","perks":[5008]}]},
         {"id":8000,"name":"Précision","iconPath":"/lol-game-data/assets/v1/perk-styles/Styles/7201_Precision.png",
          "slots":[{"type":"kKeyStone","perks":[8005]}]}]
        """;
        const string perks = """
        [{"id":8214,"name":"Invocation d'Aery","iconPath":"/lol-game-data/assets/v1/perk-images/Styles/Sorcery/SummonAery/SummonAery.png"},
         {"id":8224,"name":"Orbe annulaire","iconPath":"/lol-game-data/assets/v1/perk-images/Styles/Sorcery/NullifyingOrb/Pokeshield.png"},
         {"id":8005,"name":"Attaque soutenue","iconPath":"/lol-game-data/assets/v1/perk-images/Styles/Precision/PressTheAttack/PressTheAttack.png"},
         {"id":5008,"name":"Force adaptative","iconPath":"/lol-game-data/assets/v1/perk-images/StatMods/StatModsAdaptiveForceIcon.png"}]
        """;
        var trees = RuneDataService.ParseClient(styles, perks);
        Assert.Equal(new[] { 8000, 8200 }, trees.Select(t => t.Id));
        var sorcery = trees[1];
        Assert.Equal("https://ddragon.leagueoflegends.com/cdn/img/perk-images/Styles/7202_Sorcery.png", sorcery.IconUrl);
        Assert.Equal(2, sorcery.Slots.Count); // the stat-mod row is left to the built-in shard table
        Assert.Equal(new[] { 8224 }, sorcery.Slots[1].Runes.Select(r => r.Id)); // unknown perk ids are skipped
        Assert.Equal("https://ddragon.leagueoflegends.com/cdn/img/perk-images/Styles/Sorcery/SummonAery/SummonAery.png",
            sorcery.Slots[0].Runes[0].IconUrl);

        // Built-in shard rows: offense, flex, defense, every id named by GameShardsDict.
        Assert.Equal(3, RuneDataService.ShardRows.Count);
        Assert.All(RuneDataService.ShardRows.SelectMany(r => r), s => Assert.NotEqual("", s.Name));
    }
}
