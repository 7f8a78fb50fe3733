namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Champs additionnels de l'OverlayCalibWindow (flux retour à
/// l'écran utilisateur + sous-panneau mode manuel).</summary>
public sealed record OverlayCalibDict(
    string Title,
    string Measure,
    string Hint,
    string Confirm,
    string Reject,
    string TimersTitle,
    string TimersHint,
    string TimersScaleLabel,
    string TimersReset,
    string TimersCancel,
    string ManualTitle,
    string ManualMeasure,
    string ManualHint);

/// <summary>Couche de l'OverlayRunesWindow : bannières d'état + titre modal.</summary>
public sealed record OverlayRunesDict(
    string InactiveBuild,
    string NoRunes,
    string NoSlot,
    string LcuUnavailable,
    string Failed,
    string DesignatedUnavailable,
    string NoticeTitle,
    string ChoosePage,
    string NoticeClose);

/// <summary>Couche de l'OverlayComebackWindow : bandes de confiance + phrases
/// du raisonnement.</summary>
public sealed record OverlayComebackDict(
    string BandFacile,
    string BandMoyen,
    string BandDifficile,
    string ReasonCarryNourri,
    string ReasonCibleFragile,
    string ReasonFrontline,
    string ReasonSuffix,
    string TargetsEmpty);
