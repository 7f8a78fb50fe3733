/*
 * Sets the timing for post-game refreshes: a retry schedule, a catch-up variant that starts at
 * once, and a check on whether to refresh when a session loads.
 */
using System;

namespace Logiciel_Assistant_LOL.Services;

public static class PostGameRefreshPolicy
{
    public static readonly TimeSpan ServerListCache = TimeSpan.FromMinutes(3);
    /// <summary>
    /// Each wait after the first 90 seconds is three minutes ten seconds, just past
    /// ServerListCache.
    /// </summary>
    public static readonly TimeSpan[] RetryDelays =
    {
        TimeSpan.FromSeconds(90),
        ServerListCache + TimeSpan.FromSeconds(10),
        ServerListCache + TimeSpan.FromSeconds(10),
        ServerListCache + TimeSpan.FromSeconds(10)
    };

    public static TimeSpan[] CatchUpDelays()
    {
        var delays = new TimeSpan[RetryDelays.Length];
        delays[0] = TimeSpan.Zero;
        // Copies entries 1 onward, so catch-up runs at once and then follows the same waits.
        Array.Copy(RetryDelays, 1, delays, 1, RetryDelays.Length - 1);
        return delays;
    }

    /// <summary>
    /// True only for a nonzero session that is no longer active and was not yet handled.
    /// </summary>
    public static bool ShouldCheckOnLoad(int sessionId, bool sessionActive, int handledSessionId)
        => sessionId != 0 && !sessionActive && sessionId != handledSessionId;
}
