namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>Ce que le service fait d'une mesure.</summary>
    public enum CalibrationOutcome
    {
        /// <summary>La mesure était neuve ; son résultat est proposé.</summary>
        Proposed,
        /// <summary>Une mesure du même lancement passait par là avant.</summary>
        AlreadySettled,
        /// <summary>Pas de GameConfig lisible.</summary>
        NoGameConfig,
        /// <summary>Le HUD n'a pas pu être lu.</summary>
        HudUnreadable,
        /// <summary>Rien n'a été mesuré.</summary>
        NotMeasured,
        /// <summary>Pas de fenêtre de partie visible à mesurer.</summary>
        NoGameWindow,
        /// <summary>La mesure elle-même a refusé de proposer.</summary>
        NotProposed,
        /// <summary>Les réglages sont en désaccord avec la mesure — on n'y touche pas.</summary>
        SettingsDisagree,
    }
}
