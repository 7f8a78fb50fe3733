namespace Logiciel_Assistant_LOL.Models
{
    /// <summary>
    /// Les quatre monstres épiques : Dragon, Baron, Héraut, Larve.
    /// </summary>
    public enum EpicKind
    {
        /// <summary>
        /// Ordinals follow declaration order, from Dragon at 0 to Voidgrub at 3.
        /// </summary>
        Dragon,
        Baron,
        Herald,
        Voidgrub,
    }
}
