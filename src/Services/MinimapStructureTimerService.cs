/*
 * Two timer kinds: Inhibitor, the zero value and default, and NexusTurret.
 */
namespace Logiciel_Assistant_LOL.Services
{
    public enum MinimapTimerKind
    {
        Inhibitor,
        NexusTurret,
    }
}
