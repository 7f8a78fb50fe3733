namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Typisiertes Gegenstück zu den Champions-Texten der Sprachdateien.
/// Wurzel-Keys sind flach, die 8 Stats-Keys liegen unter <c>Stats.*</c> und
/// brauchen ein Sub-Record. Artefakt ist das positionale <c>init</c>-Record
/// (Typo-Schutz per Compiler).
/// </summary>
// Member-Name = Key (SearchPlaceholder, AllyTips...), daher kein XML-Doc je Parameter.
#pragma warning disable CS1591
public sealed record ChampionsDict(
    string Loading,
    string Retry,
    string AllChampions,
    string LoadError,
    string SearchPlaceholder,
    string SortBy,
    string SortDifficultyAsc,
    string SortDifficultyDesc,
    string DifficultyLabel,
    string DifficultyBadge,
    string DetailTitle,
    string DetailTitleNamed,
    string DetailLoading,
    string NotFound,
    string DetailError,
    string Defense,
    string PerLevel,
    string StatsLevelOne,
    string AllyTips,
    string EnemyTips,
    string SectionProfile,
    string GaugeAttack,
    string GaugeMagic,
    string SectionLore,
    string SectionSpells,
    string SectionSkins,
    string CountOne,
    string CountOther,
    string CountFiltered,
    ChampionStatsDict Stats);

/// <summary>
/// Holds the eight labels that sit under Stats.* in the language files. As a positional record,
/// every label must be passed to the constructor, so adding, removing or renaming one breaks every
/// call site at compile time rather than at runtime.
/// </summary>
public sealed record ChampionStatsDict(
    string Health,
    string Resource,
    string Armor,
    string MagicResist,
    string AttackDamage,
    string AttackSpeed,
    string MoveSpeed,
    string AttackRange);
#pragma warning restore CS1591
