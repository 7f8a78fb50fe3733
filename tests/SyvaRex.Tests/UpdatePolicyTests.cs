using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

public class UpdatePolicyTests
{
    [Theory]
    [InlineData(false, "preview", "1", true)]
    [InlineData(true, "stable", "1", true)]
    [InlineData(false, "stable", "1", false)]
    [InlineData(false, "preview", "0", false)]
    public void FastModeOnlyOnDebugOrPreviewWithTheVariable(bool debug, string channel, string env, bool expected)
        => Assert.Equal(expected, UpdatePolicy.FastModeAllowed(debug, channel, env));

    [Fact]
    public void NextCheckDelayFollowsTheOutcome()
    {
        Assert.Null(UpdatePolicy.NextCheckDelay(UpdateCheckOutcome.NotInstalled));
        Assert.Equal(UpdateTimings.Normal.LockFallback, UpdatePolicy.NextCheckDelay(UpdateCheckOutcome.LockBusy));
        Assert.Equal(UpdateTimings.Fast.BusyRecheck, UpdatePolicy.NextCheckDelay(UpdateCheckOutcome.GameRunning, UpdateTimings.Fast));
    }

    [Fact]
    public void RestartPromptOncePerVersionAndNeverWhileBusy()
    {
        Assert.True(UpdatePolicy.ShouldPromptRestart("1.2.0", "1.1.0", busy: false));
        Assert.False(UpdatePolicy.ShouldPromptRestart("1.2.0", "1.2.0", busy: false));
        Assert.False(UpdatePolicy.ShouldPromptRestart("1.2.0", null, busy: true));
        Assert.False(UpdatePolicy.ShouldPromptRestart(null, null, busy: false));
        Assert.True(UpdatePolicy.IsBusy(gameInProgress: false, inChampSelect: true));
        Assert.False(UpdatePolicy.ShouldInstallAtStartup(gameProcessRunning: true));
    }

    [Fact]
    public async Task LockRetriesThreeTimesThenRethrows()
    {
        var waits = new List<TimeSpan>();
        int calls = 0;
        var ex = await Assert.ThrowsAsync<IOException>(() => UpdatePolicy.RetryOnLockAsync<int>(
            () => { calls++; throw new IOException("locked"); },
            e => e is IOException,
            d => { waits.Add(d); return Task.CompletedTask; }));
        Assert.Equal(4, calls);
        Assert.Equal(UpdatePolicy.LockRetryDelays, waits);

        calls = 0;
        int result = await UpdatePolicy.RetryOnLockAsync(
            () => ++calls < 2 ? throw new IOException("locked") : Task.FromResult(calls),
            e => e is IOException, _ => Task.CompletedTask);
        Assert.Equal(2, result);
        await Assert.ThrowsAsync<InvalidOperationException>(() => UpdatePolicy.RetryOnLockAsync<int>(
            () => throw new InvalidOperationException(), e => e is IOException, _ => Task.CompletedTask));
    }
}
