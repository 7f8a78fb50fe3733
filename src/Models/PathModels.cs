namespace Logiciel_Assistant_LOL.Models
{
    /// <summary>Les types d'éléments d'un chemin de jungle.</summary>
    public enum PathElementType
    {
        /// <summary>
        /// Camp is 0, the default. Inserting a kind mid-list shifts later values.
        /// </summary>
        Camp,
        Smite,
        Ward,
        Invade,
        Gank,
        Stroke,
        Spell,
    }
}
