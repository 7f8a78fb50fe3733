using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

public class MinimapTests
{
    private static readonly string[] Cfg =
    [
        "[General]", "WindowMode=2", "[HUD]", "; commentaire", "MinimapScale=1.0000", "FlipMiniMap=0", "GlobalScale=0.5000",
    ];

    [Fact]
    public void SizeLawFormulaMatchesEveryMeasuredPoint()
    {
        Assert.Equal(373, MinimapSizeLaw.Formula(1440, 1.0));
        foreach (var p in MinimapSizeLaw.Points)
            Assert.InRange(MinimapSizeLaw.Formula(p.AreaHeightPx, p.MinimapScale) - p.FrameSidePx,
                           -MinimapSizeLaw.TolerancePx, MinimapSizeLaw.TolerancePx);
    }

    [Fact]
    public void SizeLawAppliesOnlyWhereTheCorpusProvesIt()
    {
        Assert.Equal(MinimapSizeLaw.Formula(1440, 2.0), MinimapSizeLaw.FrameSide(2560, 1440, 2.0)); // 0..3 couverts
        Assert.NotNull(MinimapSizeLaw.FrameSide(1280, 800, 1.5));                                   // cran mesuré
        Assert.Null(MinimapSizeLaw.FrameSide(1280, 800, 1.0));                                      // cran non mesuré
        Assert.Null(MinimapSizeLaw.FrameSide(2560, 1440, 3.1));
        Assert.Null(MinimapSizeLaw.FrameSide(3440, 1440, 1.0));
        // Deux points 0 et 3 ne suffisent pas à couvrir la plage : il en faut trois.
        MinimapSizeLaw.Point P(double ms) => new(100, 100, ms, 0, 0, "");
        Assert.False(MinimapSizeLaw.IsProven([P(0), P(3)], 100, 100, 1.5));
        Assert.True(MinimapSizeLaw.IsProven([P(0), P(1), P(3)], 100, 100, 1.5));
        Assert.Equal(SizeLawVerdict.LoiInconnue, MinimapSizeLaw.Compare(null, 300));
        Assert.Equal(SizeLawVerdict.Concorde, MinimapSizeLaw.Compare(300, 303));
        Assert.Equal(SizeLawVerdict.Desaccord, MinimapSizeLaw.Compare(300, 303.5));
    }

    [Fact]
    public void PurgePlanKeepsOnlyConfirmedAnchoredLawfulOrUnprovenCalibrations()
    {
        static MinimapCalibration C(string status, double side, double left, double top)
            => new() { Status = status, Side = side, Left = left, Top = top };
        var plan = MinimapCalibrationPurge.Plan(new Dictionary<string, MinimapCalibration>
        {
            ["2560x1440|wm2|ms1.0000|gs0.0000|flip0"] = C("Confirmed", 373, 2187, 1067),  // conforme
            ["2560x1440|wm2|ms1.5000|gs0.0000|flip0"] = C("Confirmed", 430, 2130, 1010),  // hors loi (420)
            ["2560x1440|wm2|ms0.0000|gs0.0000|flip1"] = C("Confirmed", 280, 40, 1160),    // pas au coin
            ["3440x1440|wm2|ms1.0000|gs0.0000|flip0"] = C("Confirmed", 400, 3040, 1040),  // contexte non prouvé
            ["2560x1440|wm0|ms1.0000|gs0.0000|flip0"] = C("Confirmed", 373, 2187, 1067),  // fenêtré
            ["2560x1440|wm2|ms0.7500|gs0.0000|flip0"] = C("Rejected", 350, 2210, 1090),
            ["1920x1080|wm2|ms1.0000|gs0.0000|flip0"] = C("Proposed", 280, 1640, 800),
            ["1920x1080|cfg?"] = C("Confirmed", 280, 1640, 800),
        }, 1.0);
        Assert.Equal(plan.Select(d => d.Key).Order(StringComparer.Ordinal), plan.Select(d => d.Key));
        Assert.Equal(["2560x1440|wm2|ms1.0000|gs0.0000|flip0", "3440x1440|wm2|ms1.0000|gs0.0000|flip0"],
                     plan.Where(d => !d.Purge).Select(d => d.Key));

        // Clé en DIP, loi en pixels physiques : 1280×720 à 150 % = 1920×1080, ms 1.5 → 315 px = 210 DIP.
        var dpi = MinimapCalibrationPurge.Plan(new Dictionary<string, MinimapCalibration>
        {
            ["1280x720|wm2|ms1.5000|gs0.0000|flip0"] = C("Confirmed", 210, 1070, 510),
        }, 1.5);
        Assert.False(dpi.Single().Purge);
    }

    [Fact]
    public void GameConfigParsingAndCalibrationKeys()
    {
        Assert.Equal(new HudSettings(1.0, false, 0.5), MinimapGeometryService.ParseHudSettings(Cfg));
        Assert.Null(MinimapGeometryService.ParseHudSettings(["[General]", "MinimapScale=1"]));     // hors [HUD]
        Assert.Null(MinimapGeometryService.ParseHudSettings(["[HUD]", "MinimapScale=3.5"]));       // hors [0,3]
        Assert.Equal(new HudSettings(0.75, true), MinimapGeometryService.ParseHudSettings(["[hud]", "MinimapScale = 0.75", "FlipMiniMap=1"]));
        Assert.Equal(2, MinimapGeometryService.ParseWindowMode(Cfg));
        Assert.Null(MinimapGeometryService.ParseWindowMode(["[HUD]", "WindowMode=2"]));

        Assert.Equal("1920x1080|wm2|ms1.0000|gs0.5000|flip0", MinimapGeometryService.CalibrationKeyFromConfig(Cfg, 1920, 1080));
        Assert.Equal("1920x1080|wm?|ms0.7500|gs0.0000|flip1",
                     MinimapGeometryService.CalibrationKey(1920, 1080, null, new HudSettings(0.75, true)));
        Assert.Null(MinimapGeometryService.CalibrationKeyFromConfig(["[HUD]"], 1920, 1080));
        string unreadable = MinimapGeometryService.UnreadableConfigKey(1920, 1080);
        Assert.True(MinimapGeometryService.IsUnreadableConfigKey(unreadable));
        Assert.False(MinimapGeometryService.IsUnreadableConfigKey("1920x1080|wm2|ms1.0000|gs0.5000|flip0"));
    }

    [Fact]
    public void ContextGeometryFollowsLawConfirmedMeasureAndPersistedSettings()
    {
        MinimapCalibration? None(string _) => null;
        var law = MinimapGeometryService.ForContext(Cfg, 1920, 1080, 1.0, None);
        Assert.Equal(280, law.Geometry!.Value.FrameZone.Size);
        Assert.Equal(1920 - 280, law.Geometry.Value.FrameLeft);

        // Une mesure confirmée proche de la loi est gardée ; loin de la loi, la loi l'emporte.
        var near = MinimapGeometryService.ForContext(Cfg, 1920, 1080, 1.0, _ => new() { Status = "Confirmed", Side = 282 });
        Assert.Equal(282, near.Geometry!.Value.FrameSize);
        var far = MinimapGeometryService.ForContext(Cfg, 1920, 1080, 1.0, _ => new() { Status = "Confirmed", Side = 300 });
        Assert.Equal(280, far.Geometry!.Value.FrameSize);
        Assert.NotNull(far.Disagreement);

        // Hors loi prouvée : rien sans mesure confirmée.
        Assert.Null(MinimapGeometryService.ForContext(Cfg, 3440, 1440, 1.0, None).Geometry);

        // PersistedSettings.json en désaccord : géométrie inconnue si la carte change, sinon celle de la loi.
        var scale = MinimapGeometryService.ForContext(Cfg, 1920, 1080, 1.0, None, new PersistedHud(0.75, null, null));
        Assert.Null(scale.Geometry);
        Assert.Single(scale.Divergences!);
        var global = MinimapGeometryService.ForContext(Cfg, 1920, 1080, 1.0, None, new PersistedHud(1.0, false, 1.0));
        Assert.Equal(law.Geometry, global.Geometry);
        Assert.Null(MinimapGeometryService.AgreedGlobalScale(new HudSettings(1, false, 0.5), new PersistedHud(null, null, 1.0)));
        Assert.Equal(0.5, MinimapGeometryService.AgreedGlobalScale(new HudSettings(1, false, 0.5), new PersistedHud(null, null, 0.50001)));
    }

    [Fact]
    public void PersistedSettingsReadCompareAndSign()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string cfg = Path.Combine(dir, "game.cfg");
        try
        {
            Assert.Null(PersistedSettingsService.Read(cfg).Hud);
            File.WriteAllText(Path.Combine(dir, "PersistedSettings.json"), "{ \"files\": [");
            Assert.NotNull(PersistedSettingsService.Read(cfg).Error);
            File.WriteAllText(Path.Combine(dir, "PersistedSettings.json"),
                """{"files":[{"name":"Game.cfg","sections":[{"name":"General","settings":[{"name":"MinimapScale","value":"9"}]},""" +
                """{"name":"HUD","settings":[{"name":"MinimapScale","value":"0.7500"},{"name":"FlipMiniMap","value":"1"}]}]}]}""");
            PersistedRead read = PersistedSettingsService.Read(cfg);
            Assert.Equal(Path.Combine(dir, "PersistedSettings.json"), read.Path);
            Assert.Equal(new PersistedHud(0.75, true, null), read.Hud);
        }
        finally { Directory.Delete(dir, true); }

        var hud = new HudSettings(1.0, false, 0.5);
        var persisted = new PersistedHud(1.00002, true, null);
        var divergences = PersistedSettingsService.Divergences(hud, persisted);
        Assert.Single(divergences);                                          // MinimapScale dans la tolérance
        Assert.Equal(new HudSettings(1.00002, true, 0.5), PersistedSettingsService.Apply(hud, persisted));
        Assert.Equal("k", PersistedSettingsService.Signature("k", []));
        Assert.NotEqual(PersistedSettingsService.Signature("k", divergences),
                        PersistedSettingsService.Signature("k", PersistedSettingsService.Divergences(hud, new PersistedHud(2, null, null))));
    }

    [Fact]
    public void DetectedFrameMustBeAnchoredNotNarrowerThanTallAndPlausible()
    {
        RectVerdict V(int x, int y, int w, int h, bool flip = false)
            => MinimapDetectionService.Classify(new OpenCvSharp.Rect(x, y, w, h), 500, flip, 5, 50, 400);
        Assert.Equal(RectVerdict.Retenu, V(200, 200, 300, 300));
        Assert.Equal(RectVerdict.Retenu, V(0, 210, 300, 288, flip: true));       // décollé du coin, dans la tolérance
        Assert.Equal(RectVerdict.Retenu, V(0, 200, 500, 300));                   // soudé au HUD à gauche
        Assert.Equal(RectVerdict.NonAncre, V(100, 100, 300, 300));
        Assert.Equal(RectVerdict.PasCarre, V(300, 50, 200, 450));                // soudé au décor du dessus
        Assert.Equal(RectVerdict.TropPetit, V(470, 470, 30, 30));
        Assert.Equal(RectVerdict.TropGrand, V(50, 50, 450, 450));
        Assert.Equal(RectVerdict.Degenere, V(499, 0, 1, 500));
    }
}
