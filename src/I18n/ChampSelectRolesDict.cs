namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Lignes de la section « Rôles non couverts ».</summary>
public sealed record ChampSelectRolesDict(
    string AllFilled,
    string ToFill,
    string Suggestions
);
