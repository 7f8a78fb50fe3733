/*
 * Flag category; Unknown is the zero value, so default(FlagKind) is Unknown.
 */
namespace Logiciel_Assistant_LOL.Services
{
    public enum FlagKind
    {
        Unknown,
        Setting,
        Launch,
        Kill,
    }
}
