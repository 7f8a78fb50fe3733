/*
 * Two enums; Inchange and Rien are their zero values, so uninitialized fields read them.
 */
namespace Logiciel_Assistant_LOL.Services
{
    public enum GameConfigChange
    {
        Inchange,
        MemeContexte,
        NouveauContexte,
        LectureRatee,
    }

    public enum GameConfigFollowAction
    {
        Rien,
        Recalculer,
        RecalculerEtDetecter,
    }
}
