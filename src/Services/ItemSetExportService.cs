using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Exports the active item builds as League item-set JSON files in the client's
/// <c>Config\Global\Recommended\</c> folder, so the client shows them in its in-game shop.
///
/// <para><b>Off by default.</b> Gated by the <c>item_set_export_enabled</c> feature flag.</para>
///
/// <para><b>Self-cleaning.</b> Only our own files are ever removed — identified by a
/// <c>wyrmforge-</c> filename and an item-set body. Any file that carries a non-empty
/// <c>uid</c> is never deleted.</para>
/// </summary>
public static class ItemSetExportService
{
    /// <summary>Prefix of every exported file name.</summary>
    internal const string FileNamePrefix = "!!!wyrmforge-";

    /// <summary>Marker that identifies our exported file names.</summary>
    internal const string NamespaceMarker = "wyrmforge-";

    /// <summary>Prefix stamped onto every exported title so ours are visibly ours in-game.</summary>
    internal const string TitlePrefix = "Wyrm Forge — ";

    /// <summary>Feature gate.</summary>
    internal const string ExportFlagKey = "item_set_export_enabled";

    /// <summary>
    /// Sort rank given to the first/highest build; later builds step down so the client
    /// keeps our own ordering.
    /// </summary>
    internal const int TopSortRank = 1_000_000_000;

    /// <summary>Rank step between consecutive builds of a champion.</summary>
    internal const int SortRankStep = 1_000;

    /// <summary>Override for the client's Config folder — used by tests.</summary>
    internal static string? ConfigDirOverride { get; set; }

    private static readonly JsonSerializerOptions _writeOpts = new()
    {
        WriteIndented = false,
        // Keep the title's em-dash readable on disk rather than \uXXXX-escaped.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    // ── Public API ────────────────────────────────────────────────────────

    /// <summary>
    /// Writes one item-set file per active build of <paramref name="champion"/> into the
    /// client's <c>Config\Global\Recommended\</c>. Replaces our own previous output;
    /// never touches League's files.
    /// </summary>
    /// <returns>The number of files written; <c>0</c> when the feature is off, the champion
    /// cannot be resolved, no build is active, or there is nowhere to write.</returns>
    public static int ExportActiveBuilds(string? champion)
    {
        try
        {
            if (!FeatureFlagService.IsEnabled(ExportFlagKey)) return 0;

            string? ddragonKey = ResolveDDragonKey(champion);
            if (ddragonKey == null) return 0;

            ItemBuildService.EnsureLoaded();
            var builds = ItemBuildService.GetActiveBuildsForChampion(champion!);
            if (builds.Count == 0) return 0;

            string? targetDir = LocateRecommendedDirectory();
            if (targetDir == null) return 0;

            Directory.CreateDirectory(targetDir);

            // Re-deriving the full set every time keeps the file set equal to the active set
            // (an orphan from a disabled / deleted build would survive a plain overwrite).
            // CleanUp deletes only files we own.
            CleanUp();

            int written = 0;
            for (int i = 0; i < builds.Count; i++)
            {
                string path = Path.Combine(targetDir, FileNameFor(ddragonKey, i));
                string json = JsonSerializer.Serialize(BuildItemSet(builds[i], ddragonKey, i), _writeOpts);
                File.WriteAllText(path, json);
                written++;
            }
            return written;
        }
        catch (Exception ex)
        {
            LogError("ItemSetExportService.ExportActiveBuilds", ex);
            return 0;
        }
    }

    /// <summary>
    /// File name for the build at <paramref name="index"/>: <c>!!!wyrmforge-{key}-{n}.json</c>
    /// with a 1-based <c>n</c>, e.g. <c>!!!wyrmforge-MonkeyKing-1.json</c>.
    /// </summary>
    internal static string FileNameFor(string ddragonKey, int index)
        => $"{FileNamePrefix}{ddragonKey}-{index + 1}.json";

    /// <summary>
    /// Shapes a build as the client expects. Every block carries a name, so the client's
    /// shop renders them; empty blocks are dropped so an empty "Build" never reaches it.
    /// </summary>
    internal static ItemSetDto BuildItemSet(ItemBuild build, string ddragonKey, int index) => new()
    {
        Title = $"{TitlePrefix}{build.Name}",
        ChampionKey = ddragonKey,
        SortRank = TopSortRank - index * SortRankStep,
        Blocks = build.Blocks
            .Where(b => b.Items.Count > 0)
            .Select(b => new ItemSetBlockDto
            {
                Type = b.Title,
                Items = b.Items
                    .Select(i => new ItemSetItemDto
                    {
                        Id = i.Id.ToString(),
                        Count = i.Count < 1 ? 1 : i.Count
                    })
                    .ToList()
            })
            .ToList()
    };

    /// <summary>
    /// Resolves the Data-Dragon <c>DirName</c> for a champion by matching its key against the
    /// loaded champion ids (<c>MonkeyKing</c>). When no loaded champion matches, falls back to
    /// the normalized champion name; returns <c>null</c> when neither yields a value.
    /// </summary>
    internal static string? ResolveDDragonKey(string? champion)
    {
        string key = LiveGameService.ChampionKey(champion);   // punctuation-stripped, lowercase
        if (key.Length == 0) return null;

        var data = ChampionService.Champions.FirstOrDefault(
            c => LiveGameService.ChampionKey(c.Id) == key);
        if (data != null) return data.Id;   // Id is the DDragon DirName (MonkeyKing, RekSai, …)

        // No catalog match: use the normalized champion name.
        string name = LiveGameService.NormalizeChampionName(champion!.Trim());
        return string.IsNullOrWhiteSpace(name) ? null : name;
    }

    // ── Cleanup ───────────────────────────────────────────────────────────

    /// <summary>
    /// Deletes the exported files. Safe and idempotent: only recognised Wyrm Forge files
    /// are touched, every other file is left alone.
    /// </summary>
    /// <returns>The number of files removed.</returns>
    public static int CleanUp()
    {
        int removed = 0;
        try
        {
            foreach (string dir in EnumerateRecommendedDirectories())
            {
                IEnumerable<string> files;
                try { files = Directory.EnumerateFiles(dir, "*.json"); }
                catch { continue; }

                foreach (string file in files.ToList())
                {
                    if (!IsOurFileName(Path.GetFileName(file))) continue;

                    string content;
                    try { content = File.ReadAllText(file); }
                    catch { continue; }

                    if (!IsSafeToDelete(content)) continue;

                    try
                    {
                        File.Delete(file);
                        removed++;
                    }
                    catch { /* locked or read-only; a later run retries */ }
                }
            }
        }
        catch (Exception ex)
        {
            LogError("ItemSetExportService.CleanUp", ex);
        }
        return removed;
    }

    /// <summary>Kept apart so the JIT loads App (WPF) only on a real error.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void LogError(string source, Exception ex) => App.LogError(source, ex);

    // ── Pure helpers (testable) ────────────────────────────────────────────

    /// <summary>
    /// True when <paramref name="fileName"/> looks like one of our exports — the
    /// <c>!!!wyrmforge-</c> prefix, or a bare <c>wyrmforge-</c> for robustness. The
    /// content guard in <see cref="IsSafeToDelete"/> still applies, so this is never
    /// the only reason a file is deleted.
    /// </summary>
    internal static bool IsOurFileName(string fileName)
        => fileName.TrimStart('!').StartsWith(NamespaceMarker, StringComparison.OrdinalIgnoreCase)
           && fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True when the content is an item set we may delete: a JSON object with a
    /// <c>blocks</c> array and no non-empty <c>uid</c>. A file with a populated <c>uid</c>
    /// is never deleted.
    /// </summary>
    internal static bool IsSafeToDelete(string jsonContent)
    {
        try
        {
            using var doc = JsonDocument.Parse(jsonContent);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return false;
            if (doc.RootElement.TryGetProperty("uid", out var uid)
                && uid.ValueKind == JsonValueKind.String
                && !string.IsNullOrWhiteSpace(uid.GetString()))
                return false;
            return doc.RootElement.TryGetProperty("blocks", out var blocks)
                   && blocks.ValueKind == JsonValueKind.Array;
        }
        catch
        {
            return false;
        }
    }

    // ── File-system helpers ───────────────────────────────────────────────

    private static string? ConfigDirectory
        => ConfigDirOverride ?? LeagueInstallService.LocateConfigDirectory();

    /// <summary>Target for global (all-champion) item sets: <c>Config\Global\Recommended\</c>.</summary>
    private static string? LocateRecommendedDirectory()
    {
        var config = ConfigDirectory;
        return config == null ? null : Path.Combine(config, "Global", "Recommended");
    }

    /// <summary>
    /// Every Recommended folder Wyrm Forge could have written to — the global one plus any
    /// per-champion one. <see cref="CleanUp"/> draws from both.
    /// </summary>
    private static IEnumerable<string> EnumerateRecommendedDirectories()
    {
        var config = ConfigDirectory;
        if (config == null) yield break;

        string global = Path.Combine(config, "Global", "Recommended");
        if (Directory.Exists(global)) yield return global;

        string championsRoot = Path.Combine(config, "Champions");
        if (!Directory.Exists(championsRoot)) yield break;

        string[] champDirs;
        try { champDirs = Directory.GetDirectories(championsRoot); }
        catch { yield break; }

        foreach (string champDir in champDirs)
        {
            string recommended = Path.Combine(champDir, "Recommended");
            if (Directory.Exists(recommended)) yield return recommended;
        }
    }

    // ── JSON DTOs ──────────────────────────────────────────────────────────

    internal class ItemSetDto
    {
        [JsonPropertyName("title")] public string Title { get; set; } = "";
        [JsonPropertyName("championKey")] public string ChampionKey { get; set; } = "";
        [JsonPropertyName("map")] public string Map { get; set; } = "any";
        [JsonPropertyName("mode")] public string Mode { get; set; } = "any";
        [JsonPropertyName("type")] public string Type { get; set; } = "custom";
        [JsonPropertyName("priority")] public bool Priority { get; set; } = true;
        [JsonPropertyName("sortrank")] public int SortRank { get; set; }
        [JsonPropertyName("blocks")] public List<ItemSetBlockDto> Blocks { get; set; } = new();
    }

    internal class ItemSetBlockDto
    {
        [JsonPropertyName("type")] public string Type { get; set; } = "";
        [JsonPropertyName("recMath")] public bool RecMath { get; set; } = false;
        [JsonPropertyName("minSummonerLevel")] public int MinSummonerLevel { get; set; } = -1;
        [JsonPropertyName("maxSummonerLevel")] public int MaxSummonerLevel { get; set; } = -1;
        [JsonPropertyName("showIfSummonerSpell")] public string ShowIfSummonerSpell { get; set; } = "";
        [JsonPropertyName("hideIfSummonerSpell")] public string HideIfSummonerSpell { get; set; } = "";
        [JsonPropertyName("items")] public List<ItemSetItemDto> Items { get; set; } = new();
    }

    internal class ItemSetItemDto
    {
        [JsonPropertyName("id")] public string Id { get; set; } = "";
        [JsonPropertyName("count")] public int Count { get; set; } = 1;
    }
}
