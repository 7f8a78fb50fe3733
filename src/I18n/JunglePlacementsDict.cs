/*
 * Groups four strings, named Smite, Ward, Invade and Gank, in a sealed record whose value equality
 * compares all four.
 */
namespace Logiciel_Assistant_LOL.I18n
{
    public sealed record JunglePlacementsDict
    {
        public JunglePlacementsDict(string Smite, string Ward, string Invade, string Gank)
        {
            this.Smite = Smite;
            this.Ward = Ward;
            this.Invade = Invade;
            this.Gank = Gank;
        }

        public string Smite { get; init; }
        public string Ward { get; init; }
        public string Invade { get; init; }
        public string Gank { get; init; }

        /// <summary>
        /// Lets callers unpack an instance as var (s, w, i, g) = dict, in the same order as the
        /// constructor parameters.
        /// </summary>
        public void Deconstruct(out string Smite, out string Ward, out string Invade, out string Gank)
        {
            Smite = this.Smite;
            Ward = this.Ward;
            Invade = this.Invade;
            Gank = this.Gank;
        }
    }
}
