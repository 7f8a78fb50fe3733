using System.Net;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Xunit;
using Lcu = Logiciel_Assistant_LOL.Services.RunePageService;

namespace SyvaRex.Tests;

/// <summary>Champion select: rune pages written through the LCU, the rune notice, item-set export, the advisor.</summary>
public class ChampSelectTests : IDisposable
{
    private readonly FakeLcu _lcu = new();

    private static RunePage CompletePage() => new()
    {
        Primary = new RunePrimary { Tree = 8100, Keystone = 8112, Perks = new() { 8139, 8138, 8135 } },
        Secondary = new RuneSecondary { Tree = 8300, Perks = new() { 8304, 8345 } },
        Shards = new() { 5008, 5008, 5001 },
    };

    private static ItemBuild Build(string champion, bool active, RunePage? runes = null) => new()
    {
        Name = "Lethality",
        Champion = champion,
        IsActive = active,
        Runes = runes,
        Blocks = new()
        {
            new BuildBlock { Title = "Start", Items = new() { new BuildItem { Id = 1055 }, new BuildItem { Id = 2003, Count = 0 } } },
            new BuildBlock { Title = "Empty" },
        },
    };

    public ChampSelectTests()
    {
        FeatureFlagService.ResetForTests();
        Lcu.Lcu = _lcu;
        Lcu.LogWriter = _ => { };
        Lcu.DesignatedPageFor = _ => null;
    }

    public void Dispose()
    {
        ItemBuildService.Builds.Clear();
        FeatureFlagService.ResetForTests();
    }

    private sealed class FakeLcu : Lcu.IRuneLcu
    {
        public List<Lcu.LcuPageRead> Pages = new();
        public bool Reachable = true;
        public readonly List<string> Calls = new();

        public Task<List<Lcu.LcuPageRead>?> GetPagesAsync() => Task.FromResult<List<Lcu.LcuPageRead>?>(Pages);
        public Task<Lcu.LcuPerksInventory?> GetInventoryAsync() =>
            Task.FromResult<Lcu.LcuPerksInventory?>(new Lcu.LcuPerksInventory { OwnedPageCount = 2 });
        public Task<string?> GetAccountIdAsync() => Task.FromResult<string?>("account-1");
        public Task<HttpResponseMessage?> SendAsync(HttpMethod method, string path, object? body = null)
        {
            Calls.Add($"{method} {path}");
            if (!Reachable) return Task.FromResult<HttpResponseMessage?>(null);
            if (method == HttpMethod.Post) Pages.Add(new Lcu.LcuPageRead { Id = 99, Name = Lcu.PageName, IsEditable = true, IsDeletable = true });
            return Task.FromResult<HttpResponseMessage?>(new HttpResponseMessage(HttpStatusCode.OK));
        }
    }

    private static Lcu.LcuPageRead Page(long id, string name = "Mine", bool temporary = false) =>
        new() { Id = id, Name = name, IsEditable = !temporary, IsDeletable = !temporary, IsTemporary = temporary };

    [Fact]
    public async Task ApplyingRunesAtPickCreatesReplacesOrRewritesThePage()
    {
        ItemBuildService.Builds.Add(Build("Kai'Sa", active: true, CompletePage()));

        // A free slot: POST a new page, then make it current.
        _lcu.Pages = new() { Page(1), Page(2, temporary: true) };
        Assert.Equal(RunePageOutcome.Created, await Lcu.ApplyForChampionAsync("Kai'Sa"));
        Assert.Equal(new[] { "GET /lol-perks/v1/pages", "POST /lol-perks/v1/pages", "PUT /lol-perks/v1/currentpage" }, _lcu.Calls);
        Assert.Equal(new RunePageResult(RunePageOutcome.Created, "Kai'Sa", Lcu.LastResult!.Value.At), Lcu.LastResult);

        // Our page exists now: it is rewritten in place.
        _lcu.Calls.Clear();
        Assert.Equal(RunePageOutcome.Replaced, await Lcu.ApplyForChampionAsync("kaisa"));
        Assert.Equal("PUT /lol-perks/v1/pages/99", _lcu.Calls[0]);

        // Account full, no page designated, then a designated page.
        _lcu.Pages = new() { Page(1), Page(2) };
        Assert.Equal(RunePageOutcome.NoSlotAvailable, await Lcu.ApplyForChampionAsync("Kai'Sa"));
        Lcu.DesignatedPageFor = account => account == "account-1" ? 2 : null;
        Assert.Equal(RunePageOutcome.DesignatedRewritten, await Lcu.ApplyForChampionAsync("Kai'Sa"));
        Lcu.DesignatedPageFor = _ => 7;
        Assert.Equal(RunePageOutcome.DesignatedPageUnavailable, await Lcu.ApplyForChampionAsync("Kai'Sa"));

        _lcu.Reachable = false;
        Assert.Equal(RunePageOutcome.LcuUnavailable, await Lcu.ApplyForChampionAsync("Kai'Sa"));
    }

    [Fact]
    public async Task NothingIsWrittenWithoutAnActiveCompletePageOrWithTheFlagOff()
    {
        ItemBuildService.Builds.Add(Build("Ahri", active: false, CompletePage()));
        Assert.Equal(RunePageOutcome.InactiveBuild, await Lcu.ApplyForChampionAsync("Ahri"));
        ItemBuildService.Builds[0] = Build("Ahri", active: true, new RunePage());
        Assert.Equal(RunePageOutcome.NoRunes, await Lcu.ApplyForChampionAsync("Ahri"));
        Assert.Equal(RunePageOutcome.NothingToApply, await Lcu.ApplyForChampionAsync("Zed"));

        ItemBuildService.Builds.Add(Build("Zed", active: true, CompletePage()));
        TestState.Flags((Lcu.ApplyFlagKey, false));
        Assert.Equal(RunePageOutcome.NothingToApply, await Lcu.ApplyForChampionAsync("Zed"));
        Assert.Empty(_lcu.Calls);
    }

    [Fact]
    public void WritePlanAndFreeSlotRules()
    {
        var inv = new Lcu.LcuPerksInventory { OwnedPageCount = 2 };
        var ours = Page(5, "  " + Lcu.PageName.ToUpperInvariant() + " ");
        Assert.Equal(Lcu.WriteKind.PutOurs, Lcu.PlanWrite(new List<Lcu.LcuPageRead> { Page(1), ours }, inv, null).Kind);
        // Riot's recommended (temporary) pages don't take a slot.
        Assert.True(Lcu.HasFreeSlot(new List<Lcu.LcuPageRead> { Page(1), Page(2, temporary: true) }, inv));
        Assert.False(Lcu.HasFreeSlot(new List<Lcu.LcuPageRead>(), null));
        var full = new List<Lcu.LcuPageRead> { Page(1), Page(2) };
        Assert.Equal(Lcu.WriteKind.NoSlot, Lcu.PlanWrite(full, inv, null).Kind);
        Assert.Equal(Lcu.WriteKind.PutDesignated, Lcu.PlanWrite(full, inv, 2).Kind);
        Assert.Equal(Lcu.WriteKind.DesignatedUnavailable, Lcu.PlanWrite(full, inv, 3).Kind);
        var recommended = new List<Lcu.LcuPageRead> { Page(1), Page(2, temporary: true) };
        Assert.Equal(Lcu.WriteKind.DesignatedUnavailable, Lcu.PlanWrite(recommended, new() { OwnedPageCount = 1 }, 2).Kind);
    }

    [Fact]
    public void RuneNoticeShowsFailuresUntilDismissedOrOld()
    {
        var now = new DateTime(2026, 12, 10, 18, 0, 0);
        var failed = new RunePageResult(RunePageOutcome.NoSlotAvailable, "Ahri", now.AddMinutes(-1));

        Assert.Equal(RuneNoticeAction.Close, RuneNoticePolicy.Decide(null, null, now));
        Assert.Equal(RuneNoticeAction.Close, RuneNoticePolicy.Decide(failed with { Outcome = RunePageOutcome.Created }, null, now));
        Assert.Equal(RuneNoticeAction.Show, RuneNoticePolicy.Decide(failed, null, now));
        Assert.Equal(RuneNoticeAction.Close, RuneNoticePolicy.Decide(failed, null, now.AddMinutes(30)));
        // Dismissed: the retries of the same champion select don't bring it back.
        Assert.Equal(RuneNoticeAction.None, RuneNoticePolicy.Decide(failed, failed.At, now));
        Assert.Equal(RuneNoticeAction.None, RuneNoticePolicy.Decide(failed with { At = now }, failed.At, now));

        Assert.True(RuneNoticePolicy.OffersPageChoice(RunePageOutcome.DesignatedPageUnavailable));
        Assert.False(RuneNoticePolicy.OffersPageChoice(RunePageOutcome.LcuUnavailable));
        Assert.True(RuneNoticePolicy.OverlayTookOver(failed, failed));
        Assert.False(RuneNoticePolicy.OverlayTookOver(failed, null));
        // A written page is final: it is not rewritten at every poll.
        Assert.True(Lcu.IsFinal(RunePageOutcome.DesignatedRewritten));
        Assert.False(Lcu.IsFinal(RunePageOutcome.DesignatedPageUnavailable));
    }

    [Fact]
    public void ItemSetsAreShapedForTheClientAndOnlyOurFilesAreDeletable()
    {
        var set = ItemSetExportService.BuildItemSet(Build("Wukong", active: true), "MonkeyKing", 1);
        Assert.Equal(ItemSetExportService.TopSortRank - ItemSetExportService.SortRankStep, set.SortRank);
        Assert.Equal("MonkeyKing", set.ChampionKey);
        var block = Assert.Single(set.Blocks);
        Assert.Equal(new[] { ("1055", 1), ("2003", 1) }, block.Items.Select(i => (i.Id, i.Count)));
        Assert.Equal("!!!wyrmforge-MonkeyKing-2.json", ItemSetExportService.FileNameFor("MonkeyKing", 1));

        TestState.With(ChampionService.Champions, () => Assert.Equal("MonkeyKing", ItemSetExportService.ResolveDDragonKey("wukong")),
            new ChampionData { Id = "MonkeyKing", Name = "Wukong" });
        Assert.Equal("Kaisa", ItemSetExportService.ResolveDDragonKey("Kai'Sa"));
        Assert.Null(ItemSetExportService.ResolveDDragonKey(" "));

        Assert.True(ItemSetExportService.IsOurFileName("wyrmforge-x.json"));
        Assert.False(ItemSetExportService.IsOurFileName("mine.json"));
        Assert.True(ItemSetExportService.IsSafeToDelete("{\"blocks\":[]}"));
        Assert.False(ItemSetExportService.IsSafeToDelete("{\"uid\":\"abc\",\"blocks\":[]}"));
        Assert.False(ItemSetExportService.IsSafeToDelete("not json"));
    }

    [Fact]
    public void ActiveBuildsAreExportedInPlaceOfOurStaleFilesAndOthersAreKept()
    {
        var dir = Directory.CreateTempSubdirectory("config").FullName;
        var recommended = Directory.CreateDirectory(Path.Combine(dir, "Global", "Recommended")).FullName;
        ItemSetExportService.ConfigDirOverride = dir;
        try
        {
            File.WriteAllText(Path.Combine(recommended, "!!!wyrmforge-Ahri-2.json"), "{\"blocks\":[]}");
            File.WriteAllText(Path.Combine(recommended, "!!!wyrmforge-Mine.json"), "{\"uid\":\"u1\",\"blocks\":[]}");
            TestState.Flags((ItemSetExportService.ExportFlagKey, true));
            ItemBuildService.Builds.Add(Build("Ahri", active: true));

            Assert.Equal(1, ItemSetExportService.ExportActiveBuilds("Ahri"));
            Assert.Equal(new[] { "!!!wyrmforge-Ahri-1.json", "!!!wyrmforge-Mine.json" },
                Directory.GetFiles(recommended).Select(Path.GetFileName).Order());
            Assert.Contains("\"blocks\":[{\"type\":\"Start\"", File.ReadAllText(Path.Combine(recommended, "!!!wyrmforge-Ahri-1.json")));
            Assert.Equal(1, ItemSetExportService.CleanUp());
        }
        finally
        {
            ItemSetExportService.ConfigDirOverride = null;
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void AdvisorFindsOpenRolesAndMissingNeeds()
    {
        TestState.With(ChampionService.Champions, () =>
        {
            var team = new List<ChampSelectPick>
            {
                new() { ChampionName = "Jinx", AssignedPosition = "bottom" },
                new() { ChampionName = "Zed", AssignedPosition = "middle" },
                new() { AssignedPosition = "top" },
            };
            var analysis = ChampionAdviceService.Analyze(team);
            Assert.Equal(2, analysis.Comp.Ad);
            Assert.Equal(new[] { "top", "jungle", "utility" }, analysis.Roles.Where(r => !r.Filled).Select(r => r.Role));
            var needs = analysis.Comp.Needs.Select(n => n.Category).ToList();
            Assert.Contains(ChampionAdviceService.NeedFrontline, needs);
            Assert.Contains(ChampionAdviceService.NeedMagicDamage, needs);
            Assert.DoesNotContain(ChampionAdviceService.NeedPhysicalDamage, needs);
            Assert.StartsWith(string.Format(Logiciel_Assistant_LOL.I18n.Loc.I.T.ChampSelect.Verdict.Missing, "").TrimEnd(),
                ChampionAdviceService.BuildVerdict(analysis));
            Assert.Equal(Logiciel_Assistant_LOL.I18n.Loc.I.T.ChampSelect.Verdict.NoPick,
                ChampionAdviceService.BuildVerdict(ChampionAdviceService.Analyze(new())));
        },
        new ChampionData { Id = "Jinx", Name = "Jinx", Tags = new() { "Marksman" } },
        new ChampionData { Id = "Zed", Name = "Zed", Tags = new() { "Assassin" } });
    }

    [Theory]
    [InlineData("\"C:/Riot Games/LeagueClientUx.exe\" \"--install-directory=C:/Riot Games/League of Legends/\" \"--app-port=1\"", @"C:\Riot Games\League of Legends")]
    [InlineData("LeagueClientUx.exe --install-directory=D:\\LoL --remoting-auth-token=x", @"D:\LoL")]
    [InlineData("LeagueClientUx.exe --app-port=1", null)]
    public void InstallDirectoryIsReadFromTheClientCommandLine(string commandLine, string? expected)
        => Assert.Equal(expected, LcuService.ParseInstallDirectory(commandLine));
}
