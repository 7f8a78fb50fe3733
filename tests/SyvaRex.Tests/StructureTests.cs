using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

public class StructureTests
{
    private static StructureObservation? O(double x, double y, double score = 0.9) => new StructureObservation(x, y, score);

    [Fact]
    public void ConsensusNeedsThreeConcordantStrongFiniteReadings()
    {
        // Côté 200 px : tolérance 2 px = 0.01. Le plus grand groupe concordant l'emporte, en médianes.
        var result = StructurePositions.Consensus(
            [O(0.50, 0.50), O(0.505, 0.50, 0.8), O(0.51, 0.51, 0.7), O(0.80, 0.80), null], 0.6, 200);
        Assert.Equal((0.505, 0.50, 0.8), result);
        Assert.Null(StructurePositions.Consensus([O(0.5, 0.5), O(0.5, 0.5), O(0.5, 0.5, 0.5)], 0.6, 200));      // score faible
        Assert.Null(StructurePositions.Consensus([O(0.5, 0.5), O(0.5, 0.5), O(double.NaN, 0.5)], 0.6, 200));   // non fini
        Assert.Null(StructurePositions.Consensus([O(0.5, 0.5), O(0.5, 0.5), O(0.52, 0.5)], 0.6, 200));         // hors tolérance
    }

    [Fact]
    public void ResolvePrefersMeasuredThenStoredThenConstant()
    {
        var constants = new Dictionary<string, (double X, double Y)> { ["K"] = (0.1, 0.2) };
        var stored = new Dictionary<string, StoredStructurePoint> { ["K"] = new() { X = 0.3, Y = 0.4, MeasuredAt = "2026-01-02" } };
        var measured = new Dictionary<string, (double X, double Y, double Score)> { ["K"] = (0.5, 0.6, 0.9) };

        var m = StructurePositions.Resolve("K", measured, stored, constants, new DateTime(2026, 3, 4));
        Assert.Equal(new ResolvedStructurePosition(0.5, 0.6, StructurePositionSource.Measured, 0.9, "2026-03-04"), m);
        var invalid = new Dictionary<string, (double X, double Y, double Score)> { ["K"] = (1.5, 0.6, 0.9) };
        Assert.Equal(StructurePositionSource.Stored, StructurePositions.Resolve("K", invalid, stored, constants)!.Value.Source);
        Assert.Equal("2026-01-02", StructurePositions.Resolve("K", null, stored, constants)!.Value.MeasuredAt);
        Assert.Equal(new ResolvedStructurePosition(0.1, 0.2, StructurePositionSource.Constant), StructurePositions.Resolve("K", null, null, constants));
        Assert.Null(StructurePositions.Resolve("X", measured, stored, constants));
    }

    [Fact]
    public void SessionCapturesFiveTimesFromSixtySecondsThenConcludes()
    {
        var session = new StructureMeasurementSession();
        Assert.False(session.ShouldCapture(100));                 // pas de géométrie
        Assert.False(session.BindGeometry(10, 20, 200));
        Assert.False(session.ShouldCapture(59));
        Assert.True(session.HidesGhosts(58));

        var capture = new Dictionary<string, StructureObservation?> { ["ORDER_Top"] = O(0.08, 0.75), ["CHAOS_Top"] = null };
        double t = 60;
        for (int i = 0; i < StructurePositions.CaptureCount; i++, t += 6)
        {
            Assert.True(session.ShouldCapture(t));
            session.MarkStarted(t);
            Assert.False(session.ShouldCapture(t + 6));           // une capture en vol
            if (i == 1)
            {
                session.CancelCapture(session.Version);           // annulée : la même capture repart
                Assert.False(session.ShouldCapture(t + 5));      // intervalle compté depuis le départ
                session.MarkStarted(t);
            }
            Assert.False(session.AddCapture(session.Version - 1, capture, 200));   // périmée
            Assert.True(session.AddCapture(session.Version, capture, 200));
        }
        Assert.True(session.IsComplete);
        Assert.Equal((0.08, 0.75, 0.9), session.Result!["ORDER_Top"]);
        Assert.False(session.Result.ContainsKey("CHAOS_Top"));
        Assert.Equal("done 1 accepted", session.Describe());
        Assert.False(session.HidesGhosts(t));
        Assert.False(session.ShouldCapture(t + 60));

        Assert.False(session.BindGeometry(10.5, 20, 200.5));      // à moins d'un pixel : rien ne change
        Assert.True(session.BindGeometry(10, 20, 250));           // mesure perdue
        Assert.Equal("measuring 0/5", session.Describe());
    }

    [Fact]
    public void SessionWithoutAnyAgreementStillEnds()
    {
        var session = new StructureMeasurementSession();
        session.BindGeometry(0, 0, 200);
        for (int i = 0; i < StructurePositions.CaptureCount; i++)
        {
            session.MarkStarted(60 + 6 * i);
            session.AddCapture(session.Version, new Dictionary<string, StructureObservation?> { ["ORDER_Top"] = O(0.1 * i, 0.5) }, 200);
        }
        Assert.True(session.IsComplete);
        Assert.Empty(session.Result!);
        Assert.False(session.HidesGhosts(200));                   // les fantômes reviennent
    }
}
