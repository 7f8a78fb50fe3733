// Lightweight UI dict records for the overlay.

namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Freshness chip labels + tooltip fix button.</summary>
public sealed record OverlayFreshnessDict(
    string Checking,
    string UpToDate,
    string Stale,
    string BehindOne,
    string BehindOther,
    string Approximate,
    string Fix,
    string Unknown,
    string SourceOverride,
    string PlayerStale);

/// <summary>Overlay HUD control headers + role badges + per-stat tooltips + path/build editor.</summary>
public sealed record OverlayHudDict(
    string StatsTitle,
    string ComebackTitle,
    string TargetsTitle,
    string ItemAdviceTooltip,
    string TrackerHorizontal,
    string TrackerVertical,
    string GoldTeam,
    string RoleTop,
    string RoleJungle,
    string RoleMid,
    string RoleBot,
    string RoleSupport,
    string StatLevel,
    string StatCs,
    string StatCsPerMin,
    string StatGoldPerMin,
    string StatKda,
    string StatVision,
    string PathListTitle,
    string PathSpellFallback,
    string ItemBuildTitle,
    string HideBlock,
    string BlockHiddenToast,
    string EditStats,
    string StatsEditorTitle);
