/*
 * Team side; Unknown is the zero value, so default(TeamSide) is Unknown.
 */
namespace Logiciel_Assistant_LOL.Models
{
    public enum TeamSide
    {
        Unknown,
        Order,
        Chaos,
    }
}
