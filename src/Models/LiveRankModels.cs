namespace Logiciel_Assistant_LOL.Models
{
    /// <summary>L'état du rang d'un joueur de la partie en cours.</summary>
    public enum LiveRankStatus
    {
        /// <summary>
        /// Pending is 0, so an unset rank status reads as pending.
        /// </summary>
        Pending,
        Ranked,
        Unranked,
        Unavailable,
        Bot,
    }

    /// <summary>L'état affiché par l'UI des rangs en direct.</summary>
    public enum LiveRanksUiState
    {
        /// <summary>
        /// NotRequested is 0, the default UI state.
        /// </summary>
        NotRequested,
        Loading,
        Ready,
        CustomGame,
        ComingSoon,
        NotAttributable,
        Unavailable,
    }
}
