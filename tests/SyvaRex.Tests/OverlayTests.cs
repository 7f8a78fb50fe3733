using System.Globalization;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

public class OverlayTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "overlay-tests-" + Guid.NewGuid().ToString("N"));

    public OverlayTests()
    {
        FeatureFlagService.ResetForTests();
        OverlayConfigService.ResetForTests();
        OverlayConfigService.FilePathOverride = Path.Combine(_dir, "overlayconfig.json");
        StatsConfigService.ResetForTests();
        StatsConfigService.FilePathOverride = Path.Combine(_dir, "statsconfig.json");
    }

    public void Dispose()
    {
        FeatureFlagService.ResetForTests();
        OverlayConfigService.ResetForTests();
        OverlayConfigService.FilePathOverride = null;
        StatsConfigService.ResetForTests();
        StatsConfigService.FilePathOverride = null;
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    private static void Flags(params (string Key, bool Value)[] flags) => TestState.Flags(flags);

    [Fact]
    public void DisplayedConfigIsUserChoiceAndRemoteFlagsAndSessionMask()
    {
        // Ce que l'overlay affiche : OverlayBlocks.ApplySessionMask(OverlayConfigService.EffectiveConfig, masqués).
        Flags(("overlay_show_gold_diff", false));
        OverlayConfigService.Config.ShowComebackPanel = false;

        var display = OverlayBlocks.ApplySessionMask(OverlayConfigService.EffectiveConfig, new HashSet<OverlayBlock> { OverlayBlock.Stats });

        Assert.False(display.ShowGoldDiff);             // coupé à distance
        Assert.False(display.ShowStatsPanel);           // masqué pour la partie (✕)
        Assert.False(display.ShowComebackPanel);        // choix de l'utilisateur
        Assert.False(display.ShowNexusTurretTimers);    // overlay_show_nexus_turret_timers : fermé au démarrage à froid
        Assert.True(display.ShowTodoPanel);
        Assert.True(display.ShowInhibTimers);
        // Les choix de l'utilisateur ne sont pas touchés.
        Assert.True(OverlayConfigService.Config.ShowGoldDiff);
        Assert.True(OverlayConfigService.Config.ShowStatsPanel);
        Assert.True(OverlayConfigService.Config.ShowNexusTurretTimers);
    }

    [Fact]
    public void OverlayKillSwitchTurnsEveryWidgetOffButKeepsTheTimelineMode()
    {
        Flags(("overlay_enabled", false), ("overlay_show_nexus_turret_timers", true));
        OverlayConfigService.Config.UseTimelineView = true;

        var effective = OverlayConfigService.EffectiveConfig;

        Assert.Equal(19, OverlayFlagKeys.Properties.Count);
        Assert.All(OverlayFlagKeys.Properties, p => Assert.False((bool)typeof(OverlayConfig).GetProperty(p)!.GetValue(effective)!));
        Assert.True(effective.UseTimelineView);
        Assert.Equal("overlay_show_path_minimap", OverlayFlagKeys.For(nameof(OverlayConfig.ShowPathMinimap)));
    }

    [Fact]
    public void PreferenceIsSavedAndReadBackAndUnknownNamesAreRefused()
    {
        int changes = 0;
        Action onChanged = () => changes++;
        OverlayConfigService.ConfigChanged += onChanged;
        try
        {
            OverlayConfigService.SetPreference(nameof(OverlayConfig.ShowItemBuild), false);
            Assert.Throws<ArgumentException>(() => OverlayConfigService.SetPreference(nameof(OverlayConfig.UseTimelineView), true));
        }
        finally { OverlayConfigService.ConfigChanged -= onChanged; }

        Assert.Equal(1, changes);
        OverlayConfigService.ResetForTests();
        OverlayConfigService.Load();
        Assert.False(OverlayConfigService.Config.ShowItemBuild);
        Assert.True(OverlayConfigService.Config.ShowGoldDiff);
    }

    [Fact]
    public void HitArbiterGivesTheMinimapToTheGameThenInteractiveToWpfThenWeakToTheGame()
    {
        var minimap = new MinimapGeometry(200, 1700, 860, true);
        (double, double, double, double)[] interactive = { (1600, 800, 200, 100), (100, 100, 200, 100) };
        (double, double, double, double)[] weak = { (50, 50, 400, 400) };

        Assert.True(OverlayHitArbiter.Decide(1750, 900, minimap, null, interactive, weak));     // minimap même sous un bloc
        Assert.True(OverlayHitArbiter.Decide(10, 10, default, (0, 0, 20, 20), interactive, weak));   // contour de calibration
        Assert.False(OverlayHitArbiter.Decide(150, 150, minimap, null, interactive, weak));     // interactif sur zone faible
        Assert.True(OverlayHitArbiter.Decide(400, 400, minimap, null, interactive, weak));      // zone faible seule
        Assert.False(OverlayHitArbiter.Decide(1000, 500, minimap, null, interactive, weak));    // rien : WPF décide
        Assert.False(OverlayHitArbiter.Decide(1750, 900, default, null, [], []));              // minimap inconnue
    }

    [Fact]
    public void GameConfigFollowDetectsAgainOnlyInAnUnsettledNewContext()
    {
        var confirmed = new MinimapCalibration { Status = "Confirmed" };
        var rejected = new MinimapCalibration { Status = "Rejected" };
        var proposed = new MinimapCalibration { Status = "Proposed" };

        Assert.Equal(GameConfigFollowAction.Recalculer, GameConfigWatch.Decide(GameConfigChange.NouveauContexte, confirmed));
        Assert.Equal(GameConfigFollowAction.Recalculer, GameConfigWatch.Decide(GameConfigChange.NouveauContexte, rejected));
        Assert.Equal(GameConfigFollowAction.RecalculerEtDetecter, GameConfigWatch.Decide(GameConfigChange.NouveauContexte, proposed));
        Assert.Equal(GameConfigFollowAction.RecalculerEtDetecter, GameConfigWatch.Decide(GameConfigChange.NouveauContexte, null));
        Assert.Equal(GameConfigFollowAction.Rien, GameConfigWatch.Decide(GameConfigChange.MemeContexte, null));
        Assert.Equal(GameConfigFollowAction.Rien, GameConfigWatch.Decide(GameConfigChange.LectureRatee, proposed));
        Assert.Equal(GameConfigFollowAction.Rien, GameConfigWatch.Decide(GameConfigChange.Inchange, null));
    }

    [Fact]
    public void SpellValueBoxFallsToTheFloorForSmallIconsAndFormatsThousands()
    {
        var slot = new SpellSlot(100, 200, 50);
        var box = SpellDamageLayout.Box(slot, 50, 1.0);
        Assert.False(box.AtFloor);
        Assert.Equal(9, box.DigitHeight, 6);                              // 0,18 × 50
        Assert.Equal(200 + 25 - 2 - 3, box.Bottom, 6);
        Assert.Equal(SpellDamageLayout.Box(slot, 50, 1.25), SpellDamageLayout.Box(slot, 50, 9));   // échelle bornée

        var floor = SpellDamageLayout.Box(slot, 30, 1.0);                  // 5,4 px < 7 px
        Assert.True(floor.AtFloor);
        Assert.Equal(SpellDamageLayout.MinDigitHeight, floor.DigitHeight);
        Assert.Equal(100 + (0.25 - 19.0 / 50.0) * 30 / 2, floor.CenterX, 6);

        var inv = CultureInfo.InvariantCulture;
        Assert.Equal("-", SpellDamageLayout.Format(0, inv));
        Assert.Equal("-", SpellDamageLayout.Format(double.NaN, inv));
        Assert.Equal("999", SpellDamageLayout.Format(999.4, inv));
        Assert.Equal("1k", SpellDamageLayout.Format(999.5, inv));
        Assert.Equal("1.2k", SpellDamageLayout.Format(1234, inv));
        Assert.Equal("2k", SpellDamageLayout.Format(1500, inv, compact: true));
    }

    [Fact]
    public void SpellBarLawIsProvenFrom720To1440AndFiveByFourTo16By9()
    {
        Assert.True(SpellBarLaw.IsProven(1920, 1080));
        Assert.True(SpellBarLaw.IsProven(1280, 1024));
        Assert.True(SpellBarLaw.IsProven(2560, 1440));
        Assert.False(SpellBarLaw.IsProven(3840, 2160));       // trop haut
        Assert.False(SpellBarLaw.IsProven(2560, 1080));       // 21:9
        Assert.False(SpellBarLaw.IsProven(0, 1080));

        var bar = SpellBarLaw.Compute(2560, 1440, 0);
        double pitch = 1440 * SpellBarLaw.PitchBase;
        Assert.Equal(pitch, bar.W.CenterX - bar.Q.CenterX, 6);
        Assert.Equal(1280 + SpellBarLaw.RowOffset * pitch, bar.R.CenterX, 6);
        Assert.Equal(1440 - SpellBarLaw.SpellCenterFromBottom * pitch, bar.Q.CenterY, 6);
        Assert.Equal(SpellBarLaw.Compute(2560, 1440, 1), SpellBarLaw.Compute(2560, 1440, 3));   // globalScale borné à 1
        Assert.Equal(SpellBarLaw.Compute(2560, 1440, 0), SpellBarLaw.Compute(2560, 1440, double.NaN));
    }

    [Fact]
    public void MinimapLayerIsClampedAndScaledAroundItsCentre()
    {
        Assert.Equal((0.1, -0.1, 1.15), MinimapLayerLayout.Clamp(0.5, -0.5, 2));
        Assert.Equal((0.0, 0.0, 1.0), MinimapLayerLayout.Clamp(double.NaN, double.PositiveInfinity, double.NaN));
        Assert.Equal((0.0, 0.0, 0.85), MinimapLayerLayout.Clamp(0, 0, 0.1));

        Assert.Equal((20.0, 40.0), MinimapLayerLayout.Center(0.1, 0.2, 200, null));
        var offset = new MinimapLayerOffset { Dx = 0.05, Dy = 0.5, Scale = 0.9 };
        var (cx, cy) = MinimapLayerLayout.Center(0.5, 0.5, 200, offset);     // centre : décalage seul, dy borné
        Assert.Equal(110, cx, 6);
        Assert.Equal(120, cy, 6);
        var (x, _) = MinimapLayerLayout.Center(0.0, 0.5, 200, offset);
        Assert.Equal(((0 - 0.5) * 0.9 + 0.5 + 0.05) * 200, x, 6);
    }

    [Fact]
    public void StatsOptionIsSavedAndReadBackAndUnknownOptionsAreRefused()
    {
        int changes = 0;
        Action onChanged = () => changes++;
        StatsConfigService.ConfigChanged += onChanged;
        try
        {
            StatsConfigService.SetOption("CompareWithEnemy", !StatsConfigService.GetOption("CompareWithEnemy"));
            Assert.Throws<ArgumentException>(() => StatsConfigService.SetOption("ShowGold", true));
        }
        finally { StatsConfigService.ConfigChanged -= onChanged; }

        bool saved = StatsConfigService.GetOption("CompareWithEnemy");
        Assert.Equal(1, changes);
        StatsConfigService.ResetForTests();
        Assert.NotEqual(saved, StatsConfigService.GetOption("CompareWithEnemy"));
        StatsConfigService.Load();
        Assert.Equal(saved, StatsConfigService.GetOption("CompareWithEnemy"));
    }
}
