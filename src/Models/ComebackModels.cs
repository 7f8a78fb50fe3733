namespace Logiciel_Assistant_LOL.Models
{
    /// <summary>
    /// Bande de difficulté d'un comeback. Le label exact par champion est affiché tel quel côté
    /// UI ; cette bande colore le bouton.
    /// </summary>
    public enum ComebackBand { Facile, Moyen, Difficile }
}
