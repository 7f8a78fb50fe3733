namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Configuration screen strings for one language, grouped by section. Nearly every parameter is a
/// string, so callers that pass arguments by position get no compile error if two neighbouring
/// entries are swapped, and the wrong label silently lands on another control. Named arguments
/// avoid that. Adding or removing a parameter breaks every construction site, which keeps each
/// language complete. Record equality compares every string and the nested Freshness dictionary, so
/// two instances are equal only if all their texts match.
/// </summary>
public sealed record OverlayConfigDict(
    // Titre de l'écran Configuration.
    string Title,
    // ── Section 1 — Minuteurs d'objectifs ──
    string SectionObjectiveTimers,
    string ShowObjectiveTimers,
    string ModeClassicTimers,
    string BaronTimer,
    string HeraldTimer,
    string VoidgrubTimer,
    string DrakeTimer,
    string ModeTimeline,
    string TimelineHint,
    string DrakeScore,
    string BaronBuff,
    string ElderBuff,
    // ── Section 2 — Tracker enemi ──
    string SectionEnemyTracker,
    string ShowEnemyTracker,
    // ── Section 3 — Écart d'or ──
    string SectionGoldDiff,
    string ShowGoldDiff,
    // ── Section 4 — Stats en jeu ──
    string SectionStatsPanel,
    string ShowStatsPanel,
    // ── Section 5 — To-do in-game ──
    string SectionTodo,
    string ShowTodo,
    string NoActiveTodoHint,
    // ── Section 6 — Dégâts au sort ──
    string SectionSpellDamage,
    string ShowSpellDamage,
    string SpellDamageSizeLabel,
    // ── Section 7 — Chemin Jungle ──
    string SectionJunglePath,
    string ShowPathMinimap,
    string ShowPathList,
    // ── Section 8 — Build d'items ──
    string SectionItemBuild,
    string ShowItemBuild,
    string ItemBuildHint,
    // ── Section 9 — Minuteurs d'inhib ──
    string SectionInhibTimers,
    string ShowInhibTimers,
    string ShowNexusTurretTimers,
    // ── Section 12 — Couleurs des minuteurs (par côté / ennemi, pas par objectif) ──
    string MinimapTimerColorsLabel,
    string MinimapTimerColorsAuto,
    string MinimapTimerColorsBySide,
    string MinimapTimerSideOrder,
    string MinimapTimerSideChaos,
    string MinimapTimerRowInhib,
    string MinimapTimerRowNexusTurret,
    string MinimapTimerPickColor,
    string MinimapTimerColorsReset,
    string MinimapTimerSizesReset,      // rétablit les tailles de texte des timers de minimap
    string MinimapTimerStyleHint,
    // ── Section 10 — Alerte retour / gold (jungle) ──
    string SectionComeback,
    string ShowComeback,
    // ── Section 11 — Scoreboard shop in-game ──
    string SectionScoreboardShop,
    string HideOnScoreboardShop,
    string ShopToggleKeyLabel,
    string GoldDetailKeyLabel,
    string ScoreboardShopHint,
    // ── Overrides locaux désactivés en live ──
    string RemotelyDisabledHint,
    // ── Remise en ordre des blocs overlay déplacés ──
    string SectionBlocks,
    string ResetBlocks,
    string ResetBlocksHint,
    string ResetBlocksConfirm,
    string RestoreHiddenBlocks,
    string RestoreHiddenBlocksHint,
    // ── Recalibrage capture overlay ──
    string RecalibrateMinimap,
    string RecalibrateMinimapHint,
    string RecalibrateMinimapConfirm,
    string RecalibrateMinimapNoGameConfig,
    string RecalibrateMinimapGameConfigUnreadable,
    string RecalibrateMinimapDone,
    string AdjustMinimapTimers,
    string AdjustMinimapTimersHint,
    // ── Fiabilité « à jour / figé » ──
    OverlayFreshnessDict Freshness);
