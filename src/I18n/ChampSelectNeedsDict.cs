namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Libellés des besoins d’équipe couverts/manquants, un par besoin.
/// </summary>
public sealed record ChampSelectNeedsDict(
    string Frontline,
    string MagicDamage,
    string PhysicalDamage,
    string CrowdControl,
    string Engage
);
