/*
 * Bundles eight strings into one immutable positional record whose equality compares every string
 * by value.
 */
using System.Runtime.CompilerServices;
namespace Logiciel_Assistant_LOL.I18n;
public sealed record LiveRanksDict(
    string Loading,
    string CustomGame,
    string ComingSoon,
    string NotAttributable,
    string Unavailable,
    string RetryIn,
    string Unranked,
    string Bot);
