namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Translations for ChampSelectWindow: en-tête, ligne alliés, headers rôles/comp.
/// </summary>
public sealed record ChampSelectWindowDict(
    string Title,
    string Header,
    string AlliedChampions,
    string RolesHeader,
    string CompHeader,
    string WaitingSession,
    string WaitingPicks
);
