namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Dictionnaire i18n de l'ecran de detail des stats (<c>StatsDetailWindow</c>) :
/// bouton retour, resultats victoire/defaite, chips (KDA, multikills), courbes
/// d'evolution, tableau recapitulatif de l'equipe et libelles des colonnes.
/// Toutes les cles sont OBLIGATOIRES. Positionnel : Back, Victory, Defeat,
/// StatChampion, StatKdaRaw, StatKda, StatCs, StatGold, StatDamage,
/// ThousandsShort, StatPenta, StatQuadra, StatTriple, PerfectKda,
/// ProgressUnavailable, ChartTitle, MetricGold, MetricXp, MetricLevel,
/// MetricCs, LegendYou, LegendTeamAverage, ItemSold, Versus, ColKda,
/// ColKillParticipation, ColTank, ColCs, ColVision, ColDamage, ColGold,
/// ColWards, ColAssists.
/// </summary>
public sealed record StatsDetailDict(
    string Back, string Victory, string Defeat, string StatChampion, string StatKdaRaw,
    string StatKda, string StatCs, string StatGold, string StatDamage, string ThousandsShort,
    string StatPenta, string StatQuadra, string StatTriple, string PerfectKda, string ProgressUnavailable,
    string ChartTitle, string MetricGold, string MetricXp, string MetricLevel, string MetricCs,
    string LegendYou, string LegendTeamAverage, string ItemSold, string Versus, string ColKda,
    string ColKillParticipation, string ColTank, string ColCs, string ColVision,
    string ColDamage, string ColGold, string ColWards, string ColAssists);
