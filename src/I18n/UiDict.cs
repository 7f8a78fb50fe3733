namespace Logiciel_Assistant_LOL.I18n;

// ── Overlay + Calibration : libellés éditables ──────────

/// <summary>
/// Libellés de l'overlay et de son onglet CONFIG.
/// Clés stables groupées par sous-objet.
/// </summary>
public sealed record OverlayDict(
    OverlayConfigDict Config,
    OverlayHudDict Hud,
    OverlayCalibDict Calib,
    OverlayRunesDict Runes,
    OverlayComebackDict Comeback,
    OverlayAdviceDict Advice);

// ── Champ Select ────────────────────────────────────────

/// <summary>
/// Fenêtre d'analyse Champ Select : rôles, composition,
/// besoins et verdicts.
/// </summary>
public sealed record ChampSelectDict(
    ChampSelectWindowDict Window,
    ChampSelectRolesDict Roles,
    ChampSelectCompDict Comp,
    ChampSelectNeedsDict Needs,
    ChampSelectVerdictDict Verdict);
