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

    /// <summary>
    /// Services that keep their file under the user's AppData folder fix its path when first used: point that folder
    /// at a temporary one for the test (the only one that touches the service).
    /// </summary>
    internal static void InTempConfig(Action<string> test)
    {
        var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        var dir = Directory.CreateTempSubdirectory("config").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        try { test(dir); }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            Directory.Delete(dir, true);
        }
    }

    internal static void Flags(params (string Key, bool Value)[] flags)
        => FeatureFlagService.Apply(flags.ToDictionary(f => f.Key, f => new FlagState(f.Value, FlagKind.Kill),
                                                      StringComparer.OrdinalIgnoreCase), persist: false);
}
