using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;
using Xunit;
using static Logiciel_Assistant_LOL.Services.RiotService;

namespace SyvaRex.Tests;

public class PostGameTests
{
    [Fact]
    public void InsightsPraiseNoDeathAndWarnFromSevenDeaths()
    {
        var d = Loc.I.T.Analysis.Insights;
        var none = Assert.Single(PostGameAnalysisService.Analyze(new PostGameParticipant { Deaths = 0 }, 1800));
        Assert.Equal((d.NoDeaths, true), (none.Title, none.IsPositive));
        var many = Assert.Single(PostGameAnalysisService.Analyze(new PostGameParticipant { Deaths = 7 }, 1800));
        Assert.False(many.IsPositive);
        Assert.Contains("7", many.Description);
        Assert.Empty(PostGameAnalysisService.Analyze(new PostGameParticipant { Deaths = 6 }, 1800));
    }

    [Fact]
    public void RefreshChecksOnlyAnEndedUnhandledSessionAndCatchUpStartsAtOnce()
    {
        Assert.True(PostGameRefreshPolicy.ShouldCheckOnLoad(2, sessionActive: false, handledSessionId: 1));
        Assert.False(PostGameRefreshPolicy.ShouldCheckOnLoad(2, sessionActive: false, handledSessionId: 2));
        Assert.False(PostGameRefreshPolicy.ShouldCheckOnLoad(2, sessionActive: true, handledSessionId: 1));
        Assert.False(PostGameRefreshPolicy.ShouldCheckOnLoad(0, sessionActive: false, handledSessionId: 1));

        var catchUp = PostGameRefreshPolicy.CatchUpDelays();
        Assert.Equal(TimeSpan.Zero, catchUp[0]);
        Assert.Equal(PostGameRefreshPolicy.RetryDelays.Skip(1), catchUp.Skip(1));
        Assert.Equal(TimeSpan.FromSeconds(90), PostGameRefreshPolicy.RetryDelays[0]);
    }

    [Fact]
    public void SearchHistorySuggestsRecentMatchesButNotTheTypedEntry()
    {
        var dir = Directory.CreateTempSubdirectory("search").FullName;
        SearchHistoryService.StorePathOverride = Path.Combine(dir, "search-history.json");
        try
        {
            SearchHistoryService.Add("Zqxfaker#KR1");
            SearchHistoryService.Add("Zqxfaker#KR12");
            SearchHistoryService.Add("zqxFAKER#kr1");
            SearchHistoryService.Add("   ");

            Assert.Equal(new[] { "zqxFAKER#kr1", "Zqxfaker#KR12" }, SearchHistoryService.Suggest(" ZQXFAK "));
            Assert.Equal(new[] { "Zqxfaker#KR12" }, SearchHistoryService.Suggest("ZQXfaker#KR1"));
            Assert.Equal("zqxFAKER#kr1", SearchHistoryService.Suggest("")[0]);
            Assert.True(File.Exists(SearchHistoryService.StorePathOverride));
        }
        finally
        {
            SearchHistoryService.StorePathOverride = null;
            Directory.Delete(dir, true);
        }
    }
}
