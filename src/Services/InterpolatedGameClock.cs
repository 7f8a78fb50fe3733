using System;
using System.Diagnostics;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Smooths the polled in-game time for the overlay's live-tick timers
/// (cooldowns / ideal windows / TP-jungle reminders).
///
/// This clock anchors itself on each fresh poll and then integrates wall
/// time forward between polls at the game's own rate (real-time = 1 game
/// second per wall second while unpaused), smoothly absorbing the value the
/// next poll returns. Large gaps (pause/replay seek) hard-resync instead of
/// slowly catching up.
/// </summary>
public sealed class InterpolatedGameClock
{
    private readonly Func<double> _wall;
    private readonly double _maxCatchUpFactor;
    private readonly double _hardResyncThreshold;

    private bool _initialized;
    private double _value;       // last emitted interpolated game time
    private double _lastWall;    // wall time the clock was last advanced to
    private double _targetGame;  // game time of the most recent poll
    private double _targetWall;  // wall time of the most recent poll

    /// <param name="wallClockSeconds">
    /// Injectable monotonic clock (seconds). Defaults to a Stopwatch; tests
    /// pass a fake so the smoothing is deterministic.
    /// </param>
    /// <param name="maxCatchUpFactor">
    /// Max rate factor the integrated estimate may be nudged by to reconcile
    /// with a poll mid-flight (0.25 = ±25 %): over a 1.5 s poll interval the
    /// displayed value can deviate at most ≈0.4 s from "raw + elapsed wall",
    /// keeping past/future classification and boolean flips accurate.
    /// </param>
    /// <param name="hardResyncThreshold">
    /// Absolute raw/integrated disagreement (seconds) above which the clock
    /// snaps instead of adjusting (pause / replay seek).
    /// </param>
    public InterpolatedGameClock(
        Func<double>? wallClockSeconds = null,
        double maxCatchUpFactor = 0.25,
        double hardResyncThreshold = 5.0)
    {
        if (wallClockSeconds == null)
        {
            // The closure captures the Stopwatch, so wall seconds count from construction.
            var sw = Stopwatch.StartNew();
            wallClockSeconds = () => sw.Elapsed.TotalSeconds;
        }
        _wall = wallClockSeconds;
        _maxCatchUpFactor = maxCatchUpFactor;
        _hardResyncThreshold = hardResyncThreshold;
    }

    public bool IsInitialized => _initialized;

    /// <summary>Game time of the most recent poll (monotonic per match).</summary>
    public double LastSyncedGameTime => _targetGame;

    /// <summary>
    /// Anchor the integration on a fresh poll. Call once per poll, right
    /// after adopting the raw value; one or multiple <see cref="Now"/>
    /// reads may follow until the next poll.
    /// </summary>
    public void Sync(double rawGameTimeSeconds)
    {
        double w = _wall();
        // The first poll is adopted exactly, with nothing to blend from.
        if (!_initialized)
        {
            _initialized = true;
            _value = rawGameTimeSeconds;
            _lastWall = w;
            _targetGame = rawGameTimeSeconds;
            _targetWall = w;
            return;
        }

        // Math.Max(0, …) ignores a wall clock that stepped backwards. Example: _value 100, 1.5 s
        // since the last advance gives integrated 101.5; a raw 108 means drift 6.5, which is over
        // 5, so the clock snaps.
        double integrated = _value + Math.Max(0, w - _lastWall);
        double drift = rawGameTimeSeconds - integrated;
        _targetGame = rawGameTimeSeconds;
        _targetWall = w;
        // Below the threshold only the targets move; _value and _lastWall stay put, so Now()
        // carries on from the last shown value and blends toward the new poll.
        if (Math.Abs(drift) > _hardResyncThreshold)
        {
            _value = rawGameTimeSeconds; // pause / seek — accuracy over smoothness
            _lastWall = w;
        }
        // Otherwise the catch-up blend in Now() reconciles without a jump.
    }

    /// <summary>
    /// Current smoothed game time. Monotonic non-decreasing within an
    /// anchor; degrades to the last polled value when no wall time elapsed.
    /// </summary>
    public double Now()
    {
        // Before the first Sync this returns 0 and never reads the wall clock.
        if (!_initialized) return 0;
        double w = _wall();
        double elapsed = w - _lastWall;
        // No state changes here, so repeated reads at the same wall time return the same value.
        if (elapsed <= 0) return _value;

        // Where the poll says we are right now (it was anchored at
        // _targetWall and ticks at 1 game second per wall second).
        double bestEstimate = _targetGame + (w - _targetWall);
        double integrated = _value + elapsed;

        // Nudge the integrated rate toward the polled estimate, but never by
        // more than the catch-up budget — keeps timers monotonic and close
        // to wall-clock accuracy.
        double drift = bestEstimate - integrated;
        // Each step advances by between (1 − factor) and (1 + factor) times elapsed. At 0.25 with
        // 0.2 s elapsed that is 0.15 to 0.25 s. Non-decreasing output holds only while the factor
        // is at most 1.
        double budget = _maxCatchUpFactor * elapsed;
        if (drift > budget) drift = budget;
        if (drift < -budget) drift = -budget;

        _value = integrated + drift;
        _lastWall = w;
        return _value;
    }
}
