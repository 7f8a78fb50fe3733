/*
 * Computes the display state of four epic monsters from the game clock and the latest kill data.
 * From calls one builder per monster. Each builder takes the next spawn time from a fixed first
 * spawn or from the last kill plus a respawn delay. It then sets the timer text, the live flag and
 * the time the monster went live. Herald and voidgrubs can also be marked despawned, which blanks
 * their timer.
 */
namespace Logiciel_Assistant_LOL.Models;

/// <summary>État d'un monstre épique sur la barre de jeu temps-réel.</summary>
public sealed class EpicState
{
    public EpicKind Kind                { get; init; }
    public string   TimerText           { get; init; } = "";
    public bool     Despawned           { get; init; }
    public bool     IsLive              { get; init; }
    public double?  NextSpawnGameTime   { get; init; }
    public string?  IconPath            { get; init; }
    public string?  ColorHex            { get; init; }
    public double?  LiveSinceGameTime   { get; init; }
}

/// <summary>
/// Liste d'états d'épiques, construite à partir des events live ;
/// sert à l'affichage du timer et de l'icône de spawn.
/// </summary>
public sealed class EpicSchedule
{
    public EpicState Dragon { get; init; } = null!;
    public EpicState Baron  { get; init; } = null!;
    public EpicState Herald { get; init; } = null!;
    public EpicState Voidgrub { get; init; } = null!;

    internal const double VoidgrubDespawn = 890.0;

    /// <summary>
    /// Construit le calendrier à partir des events live.
    /// </summary>
    public static EpicSchedule From(
        double gameTime,
        double? dragonKillTime,
        bool hasSoul,
        string nextDragonIcon, string nextDragonColor,
        double? baronKillTime,
        double? heraldKillTime,  int heraldKillCount,
        double? voidgrubKillTime, int voidgrubKillCount)
    {
        var dragon   = BuildDragon(gameTime, dragonKillTime, hasSoul, nextDragonIcon, nextDragonColor);
        var baron    = BuildBaron(gameTime, baronKillTime);
        var herald   = BuildHerald(gameTime, heraldKillTime, heraldKillCount);
        var voidgrub = BuildVoidgrub(gameTime, voidgrubKillTime, voidgrubKillCount);

        return new EpicSchedule { Dragon = dragon, Baron = baron, Herald = herald, Voidgrub = voidgrub };
    }

    /// <summary>
    /// Formats seconds as minutes and two-digit seconds, dropping the fraction: 125.7 gives "2:05".
    /// </summary>
    private static string Fmt(double s)
        => $"{(int)s / 60}:{(int)s % 60:D2}";

    private static EpicState BuildDragon(
        double gt, double? kill, bool hasSoul, string icon, string color)
    {
        // Dragons respawn 300 s after a kill, or 360 s once soul is reached; before any kill the
        // first spawn is at 300. Example: a kill at 600 without soul and a clock of 750 give next
        // 900 and 150 s left, shown as "2:30".
        int respawn = hasSoul ? 360 : 300;
        double next  = kill.HasValue ? kill.Value + respawn : 300;
        double rem   = next - gt;
        bool   live  = rem <= 0;

        return new EpicState
        {
            Kind               = EpicKind.Dragon,
            NextSpawnGameTime  = live         ? null : next,
            TimerText          = rem > 0      ? Fmt(rem)      : "Live",
            IsLive             = live,
            IconPath           = icon,
            ColorHex           = color,
            LiveSinceGameTime  = live ? next  : null
        };
    }

    private static EpicState BuildBaron(double gt, double? kill)
    {
        // First spawn at 1,200 s, then 360 s after each kill; once the clock passes that time the
        // state is live and records when it became so.
        double next  = kill.HasValue ? kill.Value + 360 : 1200;
        double rem   = next - gt;
        bool   live  = rem <= 0;

        return new EpicState
        {
            Kind              = EpicKind.Baron,
            NextSpawnGameTime = live  ? null : next,
            TimerText         = rem > 0 ? Fmt(rem)    : "Live",
            IsLive            = live,
            LiveSinceGameTime = live  ? next           : null
        };
    }

    private static EpicState BuildHerald(double gt, double? kill, int killCount)
    {
        // Herald is gone after its first kill or from 1,190 s of game time; while gone it has no
        // timer, next time or live flag.
        bool despawned = killCount >= 1 || gt >= 1190.0;
        double next    = kill.HasValue ? kill.Value + 360 : 900;
        double rem     = next - gt;
        bool   live    = !despawned && rem <= 0;

        return new EpicState
        {
            Kind              = EpicKind.Herald,
            Despawned         = despawned,
            NextSpawnGameTime = despawned || live ? null : next,
            TimerText         = despawned ? ""
                                : rem > 0  ? Fmt(rem)
                                : "Live",
            IsLive            = live,
            LiveSinceGameTime = !despawned && live ? next : null
        };
    }

    private static EpicState BuildVoidgrub(double gt, double? kill, int killCount)
    {
        // Despawns: 3rd grub killed, or game time >= voidgrubDespawn
        bool despawned = killCount >= 3 || gt >= VoidgrubDespawn;

        // If a grub is alive right now (killed, awaiting next spawn cycle), show LIVE
        bool   live    = !despawned && kill.HasValue;

        double? next;
        string timerText;
        if (despawned)
        {
            next      = null;
            timerText = "";
        }
        else if (live)
        {
            next      = null;
            timerText = "Live";
        }
        else
        {
            // Before the first kill the grubs spawn at 480 s, so a clock of 400 shows "1:20"; from
            // 480 on the state turns live with 480 as its start.
            double rem = 480.0 - gt;
            live      = rem <= 0;
            next      = live ? null : 480.0;
            timerText = rem > 0 ? Fmt(rem) : "Live";
        }

        return new EpicState
        {
            Kind              = EpicKind.Voidgrub,
            Despawned         = despawned,
            NextSpawnGameTime = next,
            TimerText         = timerText,
            IsLive            = live,
            LiveSinceGameTime = live ? 480.0 : null
        };
    }
}
