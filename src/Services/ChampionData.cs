namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>La fraîcheur des fiches champion.</summary>
    public enum ChampionDataFreshness
    {
        Unknown,
        UpToDate,
        Stale,
    }

    /// <summary>
    /// Un champion de la liste Data Dragon (fr_FR/champion.json), mis en cache en JSON par
    /// ChampionService : changer sa forme impose d'incrémenter _cacheSchemaVersion.
    /// </summary>
    public class ChampionData
    {
        /// <summary>Clé Data Dragon (ex. "MonkeyKing").</summary>
        public string Id { get; set; } = "";
        /// <summary>Identifiant numérique Riot, en texte (ex. "62").</summary>
        public string NumericKey { get; set; } = "";
        public string Name { get; set; } = "";
        public string Title { get; set; } = "";
        public string IconUrl { get; set; } = "";
        /// <summary>Classes Riot (Tank, Mage, …).</summary>
        public List<string> Tags { get; set; } = new();
        public int Difficulty { get; set; }
        public string ImageFull { get; set; } = "";
        /// <summary>Statistiques de base Data Dragon (hp, hpperlevel, armor, …).</summary>
        public Dictionary<string, double> Stats { get; set; } = new();
    }
}
