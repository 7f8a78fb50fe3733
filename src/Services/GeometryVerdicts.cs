/*
 * Two geometry verdict enums; Degenere and LoiInconnue are their zero values, hence their
 * defaults.
 */
namespace Logiciel_Assistant_LOL.Services
{
    public enum RectVerdict
    {
        Degenere,
        NonAncre,
        PasCarre,
        TropPetit,
        TropGrand,
        Retenu,
    }

    public enum SizeLawVerdict
    {
        LoiInconnue,
        Concorde,
        Desaccord,
    }
}
