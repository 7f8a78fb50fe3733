using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

public class FeatureFlagTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("flags").FullName;

    public FeatureFlagTests()
    {
        FeatureFlagService.ResetForTests();
        FeatureFlagService.CacheDirOverride = _dir;
    }

    public void Dispose()
    {
        FeatureFlagService.ResetForTests();
        FeatureFlagService.CacheDirOverride = null;
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void RowsKeepOnlyKillAndLaunchFlags()
    {
        var rows = FeatureFlagService.ParseRows("""
            [{"key":"overlay_enabled","value":"TRUE","kind":"kill"},
             {"key":"shop_enabled","value":"false","kind":"launch"},
             {"key":"theme","value":"dark","kind":"setting"},
             {"key":"","value":"true","kind":"kill"},
             {"value":"true","kind":"kill"}]
            """);
        Assert.Equal(2, rows.Count);
        Assert.Equal(new FlagState(true, FlagKind.Kill), rows["OVERLAY_ENABLED"]);
        Assert.Equal(new FlagState(false, FlagKind.Launch), rows["shop_enabled"]);
        Assert.Empty(FeatureFlagService.ParseRows("{\"not\":\"an array\"}"));
        Assert.Empty(FeatureFlagService.ParseRows("<html>"));
    }

    [Fact]
    public void UnknownKeysAreOpenExceptTheColdStartClosedOnes()
    {
        Assert.True(FeatureFlagService.IsEnabled("overlay_enabled"));
        Assert.True(FeatureFlagService.IsEnabled(""));
        Assert.False(FeatureFlagService.IsEnabled("shop_enabled"));
        Assert.True(FeatureFlagService.IsLaunchFlag("scenarios_enabled"));

        FeatureFlagService.Apply(new(StringComparer.OrdinalIgnoreCase)
        {
            ["shop_enabled"] = new FlagState(true, FlagKind.Launch),
            ["overlay_enabled"] = new FlagState(false, FlagKind.Kill),
        }, persist: false);
        Assert.True(FeatureFlagService.IsEnabled("shop_enabled"));
        Assert.False(FeatureFlagService.IsEnabled("overlay_enabled"));
        Assert.False(FeatureFlagService.IsLaunchFlag("overlay_enabled"));
    }

    [Fact]
    public void ChangesAreRaisedOnceAndTheCacheReloads()
    {
        int raised = 0;
        FeatureFlagService.FlagsChanged += () => raised++;
        var rows = new Dictionary<string, FlagState>(StringComparer.OrdinalIgnoreCase)
        {
            ["quests_enabled"] = new FlagState(false, FlagKind.Launch),
        };
        Assert.True(FeatureFlagService.Apply(rows, persist: true));
        Assert.False(FeatureFlagService.Apply(new(rows, StringComparer.OrdinalIgnoreCase), persist: true));
        Assert.Equal(1, raised);

        FeatureFlagService.ResetForTests();
        Assert.True(FeatureFlagService.IsEnabled("quests_enabled"));
        FeatureFlagService.LoadFromCache();
        Assert.False(FeatureFlagService.IsEnabled("quests_enabled"));
        Assert.True(FeatureFlagService.IsLaunchFlag("quests_enabled"));
    }

    [Fact]
    public void LaunchTabsOpenOnlyWhenEveryGatingFlagIs()
    {
        var on = new HashSet<string> { LaunchTabs.Ecailles, LaunchTabs.Quests };
        Assert.True(LaunchTabs.IsOpen("forge", on.Contains));
        Assert.False(LaunchTabs.IsOpen("boutique", on.Contains));
        Assert.True(LaunchTabs.IsOpen("home", _ => false));
        Assert.False(LaunchTabs.IsOpen("scenarios"));
    }
}

public class GameWatcherTests : IDisposable
{
    public GameWatcherTests() => GameWatcher.ResetForTests();
    public void Dispose() => GameWatcher.ResetForTests();

    [Fact]
    public void SessionStartsAtOnceAndEndsAfterThreeMisses()
    {
        var events = new List<string>();
        GameWatcher.SessionStarted += id => events.Add("start " + id);
        GameWatcher.SessionEnded += () => events.Add("end");

        GameWatcher.Observe(true);
        GameWatcher.Observe(true);
        Assert.True(GameWatcher.SessionActive);
        GameWatcher.Observe(false);
        GameWatcher.Observe(false);
        Assert.True(GameWatcher.SessionActive);
        Assert.False(GameWatcher.GameInProgress);
        GameWatcher.Observe(false);
        GameWatcher.Observe(true);

        Assert.Equal(new[] { "start 1", "end", "start 2" }, events);
        Assert.Equal(2, GameWatcher.SessionId);
    }
}
