namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Editeur matchup : setup + comparaison.</summary>
public sealed record AnalysisMatchUpEditorDict(
    string Back, string NameLabel, string ModeLabel,
    string Detect, string DetectTooltip, string Save,
    string Allies, string Enemies, string Versus, string LevelLabel,
    string LevelCapTop,
    string BuildLabel, string NoBuild,
    string TempBuildNew, string TempBuildSet, string TempBuildName,
    string ChangeChampion, string AddAlly, string AddEnemy, string RoleAssign,
    string RoleRemove, string PickAlly, string PickEnemy, string SearchChampion,
    string StatsComparison, string ComparisonTable, string StatColumn,
    string VersusShort, string NoGameDetected, string DetectError,
    string NameRequired, string Saved);
