namespace Logiciel_Assistant_LOL.Services
{
    public enum RunePageOutcome
    {
        /// <summary>Les coches de l'onglet sont entièrement décochées : rien à faire.</summary>
        NothingToApply,
        /// <summary>Il y a des coches, mais pas d'onglet actif : rien qui puisse être appliqué.</summary>
        InactiveBuild,
        /// <summary>Coches et page active, mais aucune rune sélectionnée : une page vide n'est pas créée.</summary>
        NoRunes,
        /// <summary>Le LCU n'a pas pu être joint.</summary>
        LcuUnavailable,
        /// <summary>Une page existante a été mise à jour.</summary>
        Replaced,
        /// <summary>Une nouvelle page a été créée.</summary>
        Created,
        /// <summary>Aucune des pages modifiables n'est disponible.</summary>
        NoSlotAvailable,
        /// <summary>L'application de la page a échoué.</summary>
        Failed,
        /// <summary>La page désignée par l'utilisateur a été réécrite.</summary>
        DesignatedRewritten,
        /// <summary>La page désignée n'existe plus.</summary>
        DesignatedPageUnavailable,
    }

    public enum RuneNoticeAction
    {
        None,
        Show,
        Close,
    }
}
