namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Feature-flag gating of the launch-window tabs. The overloads taking a
/// predicate let the gating rules be checked without going through
/// FeatureFlagService.
/// </summary>
public static class LaunchTabs
{
    /// <summary>
    /// These strings are the flag keys handed to the isEnabled predicate. FlagsByTab refers to
    /// them, so renaming one changes which tabs it gates.
    /// </summary>
    public const string Scenarios = "scenarios_enabled";
    public const string Ecailles = "ecailles_enabled";
    public const string Quests = "quests_enabled";
    public const string Shop = "shop_enabled";
    public const string Cosmetics = "cosmetics_enabled";

    /// <summary>
    /// Tags that are missing from FlagsByTab come back open whatever the flags say.
    /// </summary>
    public static bool IsOpen(string tag) => IsOpen(tag, FeatureFlagService.IsEnabled);

    public static bool AreOpen(params string[] keys) =>
        AreOpen(FeatureFlagService.IsEnabled, keys);

    /// <summary>
    /// Every flag that gates each tab, keyed by the tab's tag.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string[]> FlagsByTab =
        new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            ["scenarios"] = [Scenarios],
            ["forge"]     = [Ecailles, Quests],
            ["boutique"]  = [Ecailles, Shop],
            ["equipement"] = [Ecailles, Cosmetics],
        };

    /// <summary>The tabs that make up the Forge section.</summary>
    public static readonly string[] ForgeTabs = ["forge", "boutique", "equipement"];

    // A tag without gating flags is always open.
    internal static bool IsOpen(string tag, Func<string, bool> isEnabled) =>
        !FlagsByTab.TryGetValue(tag, out var keys) || AreOpen(isEnabled, keys);

    /// <summary>
    /// Every key must be enabled. With no keys, All returns true, so an empty list counts as open.
    /// </summary>
    internal static bool AreOpen(Func<string, bool> isEnabled, params string[] keys) =>
        keys.All(isEnabled);
}
