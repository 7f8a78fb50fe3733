namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>La fraîcheur des fiches champion.</summary>
    public enum ChampionDataFreshness
    {
        Unknown,
        UpToDate,
        Stale,
    }
}
