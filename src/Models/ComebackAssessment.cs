/*
 * Scores how hard a comeback is for the local team as a 0–100 percent and a three-step band, using
 * the team gold difference, level difference and objective counts. From turns each input into a
 * 0–100 sub-score and blends them with the 50/30/20 weights. It then rounds the blend and maps it
 * through BandFor. The result keeps every sub-score and deficit so they can be displayed.
 */
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Models;

public sealed class ComebackAssessment
{
    public int Percent { get; init; }
    public ComebackBand Band { get; init; }
    public double GoldScore { get; init; }
    public double ObjectiveScore { get; init; }
    public double LevelScore { get; init; }
    public int GoldDeficit { get; init; }
    public int LevelDeficit { get; init; }
    public int ObjectiveDeficit { get; init; }
    public int AllyObjectivePoints { get; init; }
    public int EnemyObjectivePoints { get; init; }

    public const double WeightGold = 0.50;
    public const double WeightObjectives = 0.30;
    public const double WeightLevels = 0.20;

    public const int GoldFloor = 1_500;
    public const int GoldCap = 7_000;
    public const int LevelSaturation = 8;
    public const int LevelDeadZone = 1;
    public const int ObjectiveSaturation = 6;

    public const int PointsPerDrake = 1;
    public const int PointsSoulBonus = 3;   // par âme (bonus cumulé avec le drake de base)
    public const int PointsPerElder = 5;
    public const int PointsPerHerald = 1;
    public const int PointsPerGrubPack = 1;
    public const int PointsPerBaron = 4;

    public const int BandFacileMax = 33;
    public const int BandMoyenMax = 66;

    public static ComebackAssessment From(
        int    goldTeamDiff,
        LiveGameService.TeamLevelsData    levels,
        LiveGameService.TeamObjectivesData objectives)
    {
        // A negative team difference means being behind, so it becomes a positive deficit; gold
        // counts between 1,500 and 7,000 of deficit, so a -4,250 difference gives (4,250 - 1,500)
        // / 5,500 × 100 = 50.
        int goldDeficit  = -goldTeamDiff;
        double gScore   = Clamp0To100((goldDeficit - GoldFloor) / (double)(GoldCap - GoldFloor) * 100.0);

        int levelDeficit = levels.Diff;
        // A level deficit of zero or less scores 0; from one level up it grows by 12.5 per level
        // and saturates at 8.
        double lScore    = levelDeficit < LevelDeadZone
            ? 0.0
            : Clamp0To100(levelDeficit / (double)LevelSaturation * 100.0);

        int allyPts  = ObjectivePoints(objectives.Ally);
        int enemyPts = ObjectivePoints(objectives.Enemy);
        // Example: an enemy with three drakes and soul scores 3 + 3 = 6 against an ally's 0, a
        // deficit of 6 that reaches the 100 cap.
        int objDeficit = enemyPts - allyPts;
        double oScore  = Clamp0To100(objDeficit / (double)ObjectiveSaturation * 100.0);

        double composite = WeightGold * gScore + WeightObjectives * oScore + WeightLevels * lScore;
        // With gold 50, objectives 100 and levels 12.5 the blend is 25 + 30 + 2.5 = 57.5, which
        // rounds away from zero to 58 and falls in Moyen.
        int percent      = (int)Math.Round(Clamp0To100(composite), MidpointRounding.AwayFromZero);
        var band         = BandFor(percent);

        return new ComebackAssessment
        {
            Percent              = percent,
            Band                 = band,
            GoldScore            = gScore,
            ObjectiveScore       = oScore,
            LevelScore           = lScore,
            GoldDeficit          = goldDeficit,
            LevelDeficit         = levelDeficit,
            ObjectiveDeficit     = objDeficit,
            AllyObjectivePoints  = allyPts,
            EnemyObjectivePoints = enemyPts
        };
    }

    public static int ObjectivePoints(LiveGameService.TeamObjectiveCounts c)
        => c.Drakes                                  * PointsPerDrake
         + (c.SoulReached ? PointsSoulBonus : 0)
         + c.Elder                                   * PointsPerElder
         + c.Herald                                  * PointsPerHerald
         + c.GrubPacks                               * PointsPerGrubPack
         + c.Baron                                   * PointsPerBaron;

    public static ComebackBand BandFor(int percent)
        => percent <= BandFacileMax ? ComebackBand.Facile
         : percent <= BandMoyenMax  ? ComebackBand.Moyen
         :                            ComebackBand.Difficile;

    private static double Clamp0To100(double v) => v < 0 ? 0 : (v > 100 ? 100 : v);
}
