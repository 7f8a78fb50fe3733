using Logiciel_Assistant_LOL.Services;

namespace SyvaRex.Tests;

/// <summary>The program's lists and flags are static: tests seed them here and take their items back out.</summary>
internal static class TestState
{
    internal static void With<T>(List<T> list, Action test, params T[] items)
    {
        list.AddRange(items);
        try { test(); }
        finally { foreach (var item in items) list.Remove(item); }
    }

    internal static void Flags(params (string Key, bool Value)[] flags)
        => FeatureFlagService.Apply(flags.ToDictionary(f => f.Key, f => new FlagState(f.Value, FlagKind.Kill),
                                                      StringComparer.OrdinalIgnoreCase), persist: false);
}
