namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Textes traduits du radar de stats de la carte joueur.
/// Les noms de proprietes servent de cles JSON : PascalCase conserve exprès.
/// </summary>
public sealed record StatsRadarDict(
    string Unavailable,
    string RoleUnknown,
    string Title,
    string Grade,
    string AllGood,
    string ToImprove,
    string AxisLine,
    StatsRadarRoleDict Top,
    StatsRadarRoleDict Jungle,
    StatsRadarRoleDict Mid,
    StatsRadarRoleDict Adc,
    StatsRadarRoleDict Support);

/// <summary>
/// Les 6 libelles d'axe + les 6 conseils d'amélioration d'un role.
/// </summary>
public sealed record StatsRadarRoleDict(
    string RoleName,
    StatsRadarAxisDict Axis1,
    StatsRadarAxisDict Axis2,
    StatsRadarAxisDict Axis3,
    StatsRadarAxisDict Axis4,
    StatsRadarAxisDict Axis5,
    StatsRadarAxisDict Axis6);

/// <summary>
/// Libelle d'un axe + conseil d'amélioration.
/// </summary>
public sealed record StatsRadarAxisDict(
    string Label,
    string Advice);

/// <summary>
/// Textes traduits du bloc Badges.
/// </summary>
public sealed record StatsBadgesDict(
    StatsBadgeDict Mvp,
    StatsBadgeDict Ace,
    StatsBadgeDict TopDamage,
    StatsBadgeDict TopKills,
    StatsBadgeDict Farm,
    StatsBadgeDict Gold,
    StatsBadgeDict Vision,
    StatsBadgeDict Tank,
    StatsBadgeDict Cleaner,
    StatsBadgeDict Kills15,
    StatsBadgeDict Triple);
