/*
 * Game window layout; Inconnue is the zero value, so default(GameWindowLayout) is Inconnue.
 */
namespace Logiciel_Assistant_LOL.Services
{
    public enum GameWindowLayout
    {
        Inconnue,
        PleinEcran,
        FenetreAvecBordures,
        FenetreSansBordure,
    }
}
