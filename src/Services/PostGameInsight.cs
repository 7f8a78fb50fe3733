namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>Point clé de l'analyse d'après-partie (voir <see cref="PostGameAnalysisService"/>).</summary>
    public class PostGameInsight
    {
        public string Category { get; set; } = "";
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public bool IsPositive { get; set; }
    }
}
