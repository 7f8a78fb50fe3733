namespace Logiciel_Assistant_LOL.I18n
{
    /// <summary>Les langues de l'interface.</summary>
    public enum Lang
    {
        /// <summary>
        /// Values follow declaration order, so Fr is 0 and En is 1. Reordering changes them.
        /// </summary>
        Fr,
        En,
    }
}
