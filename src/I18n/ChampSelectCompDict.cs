namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Lignes de la section synergies/comp : classification des tags,
/// état des besoins manquants ou incertains + suggestions.
/// </summary>
public sealed record ChampSelectCompDict(
    string DamageLine,
    string TraitsLine,
    string UnratedOne,
    string UnratedOther,
    string MixedOne,
    string MixedOther,
    string TankOne,
    string TankOther,
    string UnclassifiedOne,
    string UnclassifiedOther,
    string Balanced,
    string NeedMissing,
    string NeedUncertain,
    string SuggestedChampions
);
