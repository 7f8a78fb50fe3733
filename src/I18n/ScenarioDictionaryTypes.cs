namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Liste des play books ("Mes play books" / "Play books partagés").</summary>
public sealed record ScenarioListDict(
    string Title,
    string New,
    string Refresh,
    string NeedLogin,
    string Empty,
    string Unnamed,
    string ElementCountOne,
    string ElementCountOther,
    string ConfirmDelete,
    string Edit);

/// <summary>Éditeur de play book : shell (en-tête, paliers, sauvegarde) + panneau
/// compo (banc/slots alliés et banc/slots ennemis).</summary>
public sealed record ScenarioEditorDict(
    string Back,
    string NameLabel,
    string PhaseLabel,
    string Save,
    string TypeLabel,
    string EraseAll,
    string EraseConfirm,
    string AlliesTitle,
    string EnemiesTitle,
    string PickChampion,
    string RemoveChampion,
    // Dialogue de choix de champion (recherche + galerie)
    string PickerTitle,
    // Élément du play book (dessin localisé : flèche, zone, ping, voie, ward…)
    string ElementsTitle,
    string ElementsEmpty,
    string ElementWard,
    string ElementArrow,
    string ElementZone,
    string ElementPing,
    string ElementLane,
    string NeedLoginSave,
    string SaveFailed);
