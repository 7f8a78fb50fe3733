/*
 * Damage classification; Unknown is listed last, so default(DamageClass) is Ad.
 */
namespace Logiciel_Assistant_LOL.Services
{
    public enum DamageClass
    {
        Ad,
        Ap,
        Tank,
        Mixed,
        Unknown,
    }
}
