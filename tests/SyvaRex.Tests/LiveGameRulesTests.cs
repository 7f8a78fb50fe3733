using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Xunit;
using Objectives = Logiciel_Assistant_LOL.Services.LiveGameService.TeamObjectiveCounts;

namespace SyvaRex.Tests;

public class LiveGameRulesTests
{
    [Fact]
    public void EpicTimersBeforeAnyKill()
    {
        var s = EpicSchedule.From(60, null, false, "icon", "#fff", null, null, 0, null, 0);
        Assert.Equal(("4:00", "19:00", "14:00", "7:00"),
            (s.Dragon.TimerText, s.Baron.TimerText, s.Herald.TimerText, s.Voidgrub.TimerText));
        Assert.Equal(300, s.Dragon.NextSpawnGameTime);
        Assert.Null(s.Dragon.LiveSinceGameTime);
    }

    [Fact]
    public void EpicRespawnsAndDespawnsAfterKills()
    {
        var soul = EpicSchedule.From(1300, 1000, true, "icon", "#fff", 1250, 950, 1, 600, 2);
        Assert.Equal(("1:00", "5:10"), (soul.Dragon.TimerText, soul.Baron.TimerText));   // dragon +360 s après l'âme
        Assert.True(soul.Herald.Despawned);
        Assert.True(soul.Voidgrub.Despawned);                                           // passé 890 s

        var early = EpicSchedule.From(600, 250, false, "icon", "#fff", null, null, 0, 550, 1);
        Assert.True(early.Dragon.IsLive);
        Assert.Equal(550, early.Dragon.LiveSinceGameTime);
        Assert.Equal("Live", early.Voidgrub.TimerText);                                 // un larve tué : les autres sont là
    }

    [Fact]
    public void ElderBuffTimeLeftStopsAtZero()
    {
        var buff = new ElderBuffState { ElderKillTime = 1000, BuffDuration = 150 };
        Assert.Equal(50, buff.TimeLeft(1100));
        Assert.Equal(0, buff.TimeLeft(1200));
        Assert.False(buff.IsExpired(1149));
        Assert.True(buff.IsExpired(1150));
    }

    [Fact]
    public void ComebackWeighsGoldObjectivesAndLevels()
    {
        var none = new Objectives(0, false, 0, 0, 0, 0);
        var behind = ComebackAssessment.From(-7000, new LiveGameService.TeamLevelsData(40, 44),
            new LiveGameService.TeamObjectivesData(none, new Objectives(1, false, 0, 0, 1, 0)));
        Assert.Equal((100, 50), (behind.GoldScore, behind.LevelScore));
        Assert.Equal((0, 5), (behind.AllyObjectivePoints, behind.EnemyObjectivePoints));
        Assert.Equal((85, ComebackBand.Difficile), (behind.Percent, behind.Band));   // 50 + 0,3 × 83,3 + 10

        var close = ComebackAssessment.From(-1500, new LiveGameService.TeamLevelsData(40, 40),
            new LiveGameService.TeamObjectivesData(new Objectives(2, false, 1, 0, 0, 0), none));
        Assert.Equal((0, ComebackBand.Facile), (close.Percent, close.Band));

        Assert.Equal(18, ComebackAssessment.ObjectivePoints(new Objectives(4, true, 1, 1, 1, 1)));
        Assert.Equal(new[] { ComebackBand.Facile, ComebackBand.Moyen, ComebackBand.Moyen, ComebackBand.Difficile },
            new[] { 33, 34, 66, 67 }.Select(ComebackAssessment.BandFor));
    }

    [Fact]
    public void TargetsRankFrontlineLastThenScoreThenName()
    {
        EnemyTargetSnapshot Enemy(string name, ChampionProfile? profile, int gold = 0, int level = 6, int kills = 0) =>
            new() { Champion = name, Profile = profile, EstimatedGold = gold, Level = level, Kills = kills, Deaths = 1 };

        var ranked = TargetPriority.Rank(new[]
        {
            Enemy("Sett", new ChampionProfile { Damage = DamageClass.Ad, IsFrontline = true }, 12000, 18, 10),
            Enemy("bard", null),
            Enemy("Jinx", new ChampionProfile { Damage = DamageClass.Ad }, 12000, 18, 10),
            Enemy("Azir", null),
        });
        Assert.Equal(new[] { "Jinx", "Azir", "bard", "Sett" }, ranked.Select(t => t.Champion));
        Assert.Equal((100, TargetVerdict.Prioriser, TargetPriority.ReasonCarryNourri), (ranked[0].Score, ranked[0].Verdict, ranked[0].Reason));
        Assert.Equal((45, TargetPriority.ReasonCibleFragile), (ranked[1].Score, ranked[1].Reason));
        Assert.Equal((75, TargetVerdict.Eviter), (ranked[3].Score, ranked[3].Verdict));
        Assert.Empty(TargetPriority.Rank(null));
    }

    [Fact]
    public void GameClockInterpolatesCatchesUpSlowlyAndResyncsOnJumps()
    {
        double wall = 0;
        var clock = new InterpolatedGameClock(() => wall);
        Assert.Equal(0, clock.Now());
        clock.Sync(100);
        wall = 1;
        Assert.Equal(101, clock.Now());
        clock.Sync(100.5);                      // le jeu est en retard d'une demi-seconde
        wall = 2;
        Assert.Equal(101.75, clock.Now());      // rattrapage borné à 25 % du temps écoulé
        clock.Sync(200);                        // pause ou saut : recalage immédiat
        Assert.Equal(200, clock.Now());
    }
}
