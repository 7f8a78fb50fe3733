/*
 * Two-valued verdict on a target: Prioriser, the zero value, or Eviter.
 */
namespace Logiciel_Assistant_LOL.Models
{
    public enum TargetVerdict
    {
        Prioriser,
        Eviter,
    }
}
