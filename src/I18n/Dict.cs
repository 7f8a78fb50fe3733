namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Racine du dictionnaire d'interface. Chaque section a sa clé.
/// </summary>
public sealed record Dict(
    CommonDict Common,
    GameDict Game,
    NavDict Nav,
    LightDict Light,
    BuilderDict Builder,
    StrategyDict Strategy,
    AnalysisDict Analysis,
    StatsDict Stats,
    OverlayDict Overlay,
    ChampSelectDict ChampSelect);
