using System.Reflection;
using System.Text.Json;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

public class ScenarioTests
{
    [Fact]
    public void ScenarioRoundTripsInTheShapeTheServiceSendsAndReads()
    {
        // Les options JSON du service lui-même.
        var json = (JsonSerializerOptions)typeof(ScenarioService).GetField("_json", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        var scenario = new Scenario
        {
            Name = "Dive bot",
            Allies = { new ScenarioAlly { Role = "JGL", Champion = "MonkeyKing" }, new ScenarioAlly { Role = "ADC", Champion = "Jinx", Enemy = true } },
            Drawings =
            {
                new ScenarioDrawing { Type = ScenarioDrawing.Arrow, X = 0.2, Y = 0.8, X2 = 0.75, Y2 = 0.9, Phase = "early" },
                new ScenarioDrawing { Type = ScenarioDrawing.Ward, X = 0.5, Y = 0.25, Variant = "control" },
            },
        };

        // Corps du POST de CreateScenarioAsync.
        var body = JsonSerializer.Serialize(new { user_id = "u1", name = scenario.Name, allies = scenario.Allies, drawings = scenario.Drawings }, json);
        var sent = JsonDocument.Parse(body).RootElement;
        Assert.Equal("MonkeyKing", sent.GetProperty("allies")[0].GetProperty("champion").GetString());
        Assert.True(sent.GetProperty("allies")[1].GetProperty("enemy").GetBoolean());
        Assert.Equal(0.75, sent.GetProperty("drawings")[0].GetProperty("x2").GetDouble());
        Assert.False(sent.GetProperty("drawings")[1].TryGetProperty("x2", out _));   // null omis

        // La ligne que le serveur renvoie (return=representation), relue comme par GetScenariosAsync.
        var row = $$"""
            [{"id":"6c1f0a52-9a4e-4c7b-b1f2-3d2e8f0a1b2c","user_id":"u1","name":{{sent.GetProperty("name").GetRawText()}},
              "allies":{{sent.GetProperty("allies").GetRawText()}},"drawings":{{sent.GetProperty("drawings").GetRawText()}},
              "created_at":"2026-05-02T18:30:00.123456+00:00"}]
            """;
        var back = Assert.Single(JsonSerializer.Deserialize<List<Scenario>>(row, json)!);
        Assert.Equal(("6c1f0a52-9a4e-4c7b-b1f2-3d2e8f0a1b2c", "Dive bot"), (back.Id, back.Name));
        Assert.Equal(DateTimeOffset.Parse("2026-05-02T18:30:00.123456+00:00"), back.CreatedAt);
        Assert.Equal(scenario.Allies.Select(a => (a.Role, a.Champion, a.Enemy)), back.Allies.Select(a => (a.Role, a.Champion, a.Enemy)));
        Assert.Equal(scenario.Drawings.Select(d => (d.Type, d.X, d.Y, d.X2, d.Y2, d.Variant, d.Phase)),
                     back.Drawings.Select(d => (d.Type, d.X, d.Y, d.X2, d.Y2, d.Variant, d.Phase)));
        Assert.Equal("all", back.Drawings[1].Phase);
    }
}
