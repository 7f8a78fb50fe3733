/*
 * Loads champion stat data as JSON, either from a user file under the roaming application data
 * folder or from a resource embedded in the assembly, and caches the parsed document behind a
 * lock. Lookups read base attack damage per champion and level from that cached document. The
 * service also works out how current the data is. It compares a data version against the latest
 * version from LiveGameService.GetVersion. The data version comes from a version sidecar or
 * embedded version text, or else from the highest patchLastChanged value found across the
 * champions. It then turns the resulting status into localized text for players or developers.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// PatchesBehind is 0 when up to date and -1 when the gap cannot be counted. Approximate marks a
/// data version taken from patchLastChanged values rather than version text.
/// </summary>
public readonly record struct ChampionDataStatus(
    ChampionDataFreshness State,
    int PatchesBehind,
    string DataVersion,
    string LatestVersion,
    bool Approximate,
    bool FromOverride);

public static class ChampionDataService
{
    private const string ResourceName = "Logiciel_Assistant_LOL.Data.champions_meraki.json";
    private const string VersionResourceName = "Logiciel_Assistant_LOL.Data.champions_meraki.version.txt";

    /// <summary>
    /// Value reported by TryGetBaseAD whenever it cannot read real stats.
    /// </summary>
    public const double DefaultBaseAD = 60.0;
    /// <summary>
    /// Added to the first number of a DDragon version so it lands on the same season scale as
    /// patchLastChanged values. For example, "14.5.1" becomes season 24.
    /// </summary>
    private const int SeasonOffset = 10;

    private static JsonDocument? _doc;
    private static bool _fromOverride;
    private static readonly object _lock = new();

    private static string AppDataDir => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Logiciel-Assistant-LOL");

    public static string OverridePath => Path.Combine(AppDataDir, "champions_meraki.json");
    public static string VersionSidecarPath => Path.Combine(AppDataDir, "champions_meraki.version.txt");
    /// <summary>
    /// Reads Document first so the file is loaded and the flag reflects the source actually used.
    /// </summary>
    public static bool IsFromOverride { get { lock (_lock) { _ = Document; return _fromOverride; } } }

    public static JsonDocument Document
    {
        get
        {
            lock (_lock)
            {
                // Cached result. After the first successful load the files are not read again
                // until Reset clears the cache.
                if (_doc != null) return _doc;

                // The override file takes priority. If it cannot be read or parsed, the exception
                // is swallowed and the embedded resource is used instead.
                if (File.Exists(OverridePath))
                {
                    try
                    {
                        _doc = JsonDocument.Parse(File.ReadAllText(OverridePath));
                        _fromOverride = true;
                        return _doc;
                    }
                    catch (Exception)
                    {
                    }
                }

                // A missing embedded resource throws here. Callers such as TryGetChampion and
                // GetDataPatch catch it and report failure.
                using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName)
                    ?? throw new Exception("Resource '" + ResourceName + "' introuvable");
                using var reader = new StreamReader(stream);
                _doc = JsonDocument.Parse(reader.ReadToEnd());
                _fromOverride = false;
                return _doc;
            }
        }
    }

    public static string? ReadEmbeddedVersion()
    {
        try
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(VersionResourceName);
            if (stream == null) return null;
            using var r = new StreamReader(stream);
            var s = r.ReadToEnd().Trim();
            // Empty or whitespace-only version text is treated as absent, which makes
            // GetStatusAsync fall back to scanning patchLastChanged values.
            return s.Length == 0 ? null : s;
        }
        catch
        {
            return null;
        }
    }

    public static void Reset()
    {
        // Clears the cache so the next Document access reloads from disk, for example after a new
        // override file has been written.
        lock (_lock) { _doc = null; _fromOverride = false; }
    }

    public static bool TryGetChampion(string championKey, out JsonElement champion)
    {
        champion = default;
        if (string.IsNullOrWhiteSpace(championKey)) return false;
        try
        {
            var root = Document.RootElement;
            // Lookup runs in three stages: the exact key, then the key with apostrophes and spaces
            // removed, then a case-insensitive scan comparing stripped names. For example,
            // "kha'zix" strips to "khazix" and matches a "KhaZix" property only in the scan.
            if (root.TryGetProperty(championKey, out champion)) return true;

            var normalized = championKey.Replace("'", "").Replace(" ", "");
            if (root.TryGetProperty(normalized, out champion)) return true;

            foreach (var prop in root.EnumerateObject())
            {
                if (string.Equals(prop.Name.Replace("'", "").Replace(" ", ""), normalized,
                        StringComparison.OrdinalIgnoreCase))
                {
                    champion = prop.Value;
                    return true;
                }
            }
        }
        catch (Exception)
        {
        }
        return false;
    }

    public static bool TryGetBaseAD(string championKey, int level, out double baseAD)
    {
        baseAD = DefaultBaseAD;
        if (!TryGetChampion(championKey, out var champion)) return false;
        try
        {
            if (!champion.TryGetProperty("stats", out var stats)) return false;
            if (!stats.TryGetProperty("attackDamage", out var ad)) return false;

            double flat = ad.TryGetProperty("flat", out var flatEl) ? flatEl.GetDouble() : 0.0;
            double perLevel = ad.TryGetProperty("perLevel", out var perEl) ? perEl.GetDouble() : 0.0;

            if (flat <= 0) return false;
            // Level is clamped to at least 1. With flat 60, perLevel 3 and level 5 the result is
            // 60 + 3 × 4 = 72, and level 0 gives 60. A non-number value throws inside GetDouble
            // and is caught as false.
            baseAD = flat + perLevel * (Math.Max(1, level) - 1);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static string GetDataPatch()
    {
        try
        {
            int bestScore = -1;
            string bestRaw = "";
            // Entries that are not objects, or whose patchLastChanged is missing or not a string,
            // are skipped.
            foreach (var prop in Document.RootElement.EnumerateObject())
            {
                if (prop.Value.ValueKind != JsonValueKind.Object) continue;
                if (!prop.Value.TryGetProperty("patchLastChanged", out var p)) continue;
                if (p.ValueKind != JsonValueKind.String) continue;
                var raw = p.GetString() ?? "";
                if (!TryParseDataPatch(raw, out int season, out int patch)) continue;
                // Scores order versions across seasons. "24.3" scores 2403 and beats "23.20" at
                // 2320. The raw string of the best score is returned, or "" if nothing parsed.
                int score = season * 100 + patch;
                if (score > bestScore)
                {
                    bestScore = score;
                    bestRaw = raw;
                }
            }
            return bestRaw;
        }
        catch
        {
            return "";
        }
    }

    public static bool TryParseDataPatch(string? value, out int season, out int patch)
    {
        season = 0;
        patch = 0;
        if (string.IsNullOrWhiteSpace(value)) return false;
        // Only the first two dot-separated parts are read, so "24.3.1" parses as season 24, patch
        // 3.
        var parts = value.Trim().Split('.');
        if (parts.Length < 2) return false;
        if (!int.TryParse(parts[0], out season)) return false;
        if (!int.TryParse(parts[1], out patch)) return false;
        return IsPlausible(season, patch);
    }

    public static bool TryParseDDragonVersion(string? value, out int season, out int patch)
    {
        season = 0;
        patch = 0;
        if (string.IsNullOrWhiteSpace(value)) return false;
        var parts = value.Trim().Split('.');
        if (parts.Length < 2) return false;
        if (!int.TryParse(parts[0], out int year)) return false;
        if (!int.TryParse(parts[1], out patch)) return false;
        season = year + SeasonOffset;
        return IsPlausible(season, patch);
    }

    private static bool IsPlausible(int season, int patch)
        => season >= 20 && season <= 60 && patch >= 0 && patch <= 30;

    public static ChampionDataStatus Compare(string? dataVersion, string? latestDDragon,
        bool dataIsDDragonFormat, bool fromOverride)
    {
        bool dataOk = dataIsDDragonFormat
            ? TryParseDDragonVersion(dataVersion, out int dSeason, out int dPatch)
            : TryParseDataPatch(dataVersion, out dSeason, out dPatch);

        bool latestOk = TryParseDDragonVersion(latestDDragon, out int lSeason, out int lPatch);

        // If either version fails to parse, the state is Unknown with -1, and the raw strings are
        // kept for display.
        if (!dataOk || !latestOk)
        {
            return new ChampionDataStatus(ChampionDataFreshness.Unknown, -1,
                dataVersion ?? "", latestDDragon ?? "", Approximate: !dataIsDDragonFormat, fromOverride);
        }

        bool approximate = !dataIsDDragonFormat;
        int dScore = dSeason * 100 + dPatch;
        int lScore = lSeason * 100 + lPatch;

        if (dScore >= lScore)
            return new ChampionDataStatus(ChampionDataFreshness.UpToDate, 0,
                dataVersion!, latestDDragon!, approximate, fromOverride);

        // The gap is counted only inside one season. Data 24.3 against latest 24.5 gives 2, while
        // 23.20 against 24.1 gives -1.
        int patchesBehind = (dSeason == lSeason) ? lPatch - dPatch : -1;
        return new ChampionDataStatus(ChampionDataFreshness.Stale, patchesBehind,
            dataVersion!, latestDDragon!, approximate, fromOverride);
    }

    public static async Task<ChampionDataStatus> GetStatusAsync()
    {
        try
        {
            var latest = await LiveGameService.GetVersion();
            bool fromOverride = IsFromOverride;

            // Override data takes its version only from the sidecar file next to it. Embedded data
            // uses the embedded version text.
            string? dataVersion = fromOverride
                ? (File.Exists(VersionSidecarPath) ? await File.ReadAllTextAsync(VersionSidecarPath) : null)
                : ReadEmbeddedVersion();

            dataVersion = dataVersion?.Trim();
            if (!string.IsNullOrEmpty(dataVersion))
                return Compare(dataVersion, latest, dataIsDDragonFormat: true, fromOverride: fromOverride);

            // Without version text, the newest patchLastChanged value is used, and Compare marks
            // the result as approximate.
            return Compare(GetDataPatch(), latest, dataIsDDragonFormat: false, fromOverride: IsFromOverride);
        }
        catch (Exception)
        {
            // Any failure, including the network version fetch, gives Unknown rather than an
            // exception.
            return new ChampionDataStatus(ChampionDataFreshness.Unknown, -1, "", "",
                Approximate: true, FromOverride: false);
        }
    }

    public static string DescribeStatus(ChampionDataStatus s, bool developer)
    {
        var t = I18n.Loc.I.T.Overlay.Config.Freshness;

        string src = s.FromOverride ? t.SourceOverride : "";

        // Player text omits the source marker and the patch count. An Unknown state gives an empty
        // string.
        if (!developer)
        {
            return s.State switch
            {
                ChampionDataFreshness.UpToDate => string.Format(t.UpToDate, s.DataVersion) + ".",
                ChampionDataFreshness.Stale => t.PlayerStale + ".",
                _ => ""
            };
        }

        return s.State switch
        {
            ChampionDataFreshness.UpToDate => string.Format(t.UpToDate, s.DataVersion) + src + ".",
            ChampionDataFreshness.Stale => s.PatchesBehind > 0
                ? $"{string.Format(t.Stale, s.DataVersion, s.LatestVersion)} " +
                  $"({string.Format(I18n.Loc.I.Plural(s.PatchesBehind, t.BehindOne, t.BehindOther), s.PatchesBehind)}" +
                  $"{(s.Approximate ? t.Approximate : "")}). {t.Fix}{src}."
                : $"{string.Format(t.Stale, s.DataVersion, s.LatestVersion)}. {t.Fix}{src}.",
            _ => t.Unknown + src + "."
        };
    }
}
