#pragma warning disable CS1591
namespace Logiciel_Assistant_LOL.I18n {
  public sealed record AnalysisInsightsDict(string NoDeaths, string NoDeathsDetail, string DeathsMany, string DeathsManyOne, string DeathsManyOther);
  public sealed record AnalysisDict(AnalysisMatchUpListDict List, AnalysisMatchUpEditorDict Editor, AnalysisAiDict Ai, AnalysisErrorsDict Errors, AnalysisPostGameDict PostGame, AnalysisInsightsDict Insights);
  public sealed record BuilderFiltersDict(string Ad, string Ap, string Crit, string AttackSpeed, string OnHit, string ArmorPen, string Mana, string ManaRegen, string MagicPen, string Health, string HealthRegen, string Armor, string MagicResist, string AbilityHaste, string MoveSpeed, string LifeSteal, string Omnivamp, string Tenacity, string Heal);
}
