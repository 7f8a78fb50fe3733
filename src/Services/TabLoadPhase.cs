/*
 * Tab load phase; Loading is the zero value, so default(TabLoadPhase) is Loading.
 */
namespace Logiciel_Assistant_LOL.Services
{
    public enum TabLoadPhase
    {
        Loading,
        Loaded,
        Error,
    }
}
