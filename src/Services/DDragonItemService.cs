/*
 * Fetches the item catalogue from the Data Dragon CDN, keeps only purchasable store items, and
 * holds them in memory sorted by gold cost, with a JSON copy on disk so a later start can skip the
 * download. LoadItemsAsync is the entry point: it asks for the newest game version, compares it
 * with the "version_schema" stamp in the version file, and either calls RefreshItemsAsync to
 * rebuild the list or reads the cached file. The static fields are shared state: RefreshItemsAsync
 * sets the flag that tells LoadItemsAsync whether to write the stamp, and Version, IconUrlFor and
 * Search read what the loaders left behind.
 */
using Logiciel_Assistant_LOL.Models;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Logiciel_Assistant_LOL.Services;

public static class DDragonItemService
{
    /// <summary>
    /// Appended to the game version in the stamp file, so changing it makes every existing cache
    /// look stale and forces a rebuild.
    /// </summary>
    private const string _cacheSchemaVersion = "3";
    internal const string FallbackVersion = "14.24.1";
    /// <summary>
    /// One shared client, reused by every download in this class.
    /// </summary>
    private static readonly HttpClient _http = new();
    private static List<BuildItem>? _cachedItems = null;
    private static string _cachedVersion = "";
    /// <summary>
    /// Written only by RefreshItemsAsync: reset to false at its start and set true only after the
    /// cache file is written.
    /// </summary>
    private static bool _refreshSucceeded = false;
    private static readonly string _cacheFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Logiciel-Assistant-LOL", "items_cache.json");
    private static readonly string _versionFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Logiciel-Assistant-LOL", "items_version.txt");

    /// <summary>
    /// Until a load succeeds this returns a new empty list on each call, so anything added to it is
    /// not kept.
    /// </summary>
    public static List<BuildItem> Items => _cachedItems ?? [];

    public static string Version
    {
        get
        {
            // Resolution order is the in-memory version, then the part of the stamp file before
            // the underscore, then the fallback; for example a stamp "15.10.1_3" yields "15.10.1",
            // which is also memoised.
            if (!string.IsNullOrWhiteSpace(_cachedVersion)) return _cachedVersion;
            try
            {
                if (File.Exists(_versionFilePath))
                {
                    string cachedVersion = File.ReadAllText(_versionFilePath).Trim().Split('_')[0];
                    if (LooksLikeVersion(cachedVersion))
                    {
                        _cachedVersion = cachedVersion;
                        return cachedVersion;
                    }
                }
            }
            catch { }
            return FallbackVersion; // safety net if the version file is missing or unreadable
        }
    }

    // A usable ddragon version starts with a digit and contains a dot (e.g. "15.10.1").
    internal static bool LooksLikeVersion(string? s) => !string.IsNullOrWhiteSpace(s) && char.IsDigit(s[0]) && s.Contains('.');

    public static string IconUrlFor(int itemId) => IconUrlFor(itemId, Version);

    internal static string IconUrlFor(int itemId, string version)
    {
        // Non-positive ids give an empty string, which callers can treat as "no icon".
        if (itemId <= 0) return "";
        // Anything that is not a ddragon version (empty, "latest", ...) would produce a broken URL.
        string safeVersion = LooksLikeVersion(version) ? version : FallbackVersion;
        return $"https://ddragon.leagueoflegends.com/cdn/{safeVersion}/img/item/{itemId}.png";
    }

    public static async Task LoadItemsAsync()
    {
        try
        {
            string versionsJson = await _http.GetStringAsync("https://ddragon.leagueoflegends.com/api/versions.json");
            // versions.json is an array and its first element is taken as the current version;
            // malformed JSON throws and lands in the catch below.
            string currentVersion = JsonDocument.Parse(versionsJson).RootElement[0].GetString() ?? "";
            // Only a plausible version replaces the memoised one; otherwise Version keeps reading
            // the stamp file.
            if (LooksLikeVersion(currentVersion)) _cachedVersion = currentVersion;

            string savedVersion = File.Exists(_versionFilePath) ? await File.ReadAllTextAsync(_versionFilePath) : "";
            // Rebuilds when the stamp differs (new patch or new schema) or the cache file is gone;
            // with version 15.10.1 the expected stamp is "15.10.1_3".
            if (savedVersion != currentVersion + "_" + _cacheSchemaVersion || !File.Exists(_cacheFilePath))
            {
                await RefreshItemsAsync(currentVersion);
                // The stamp is written only after a successful refresh, so a failed download
                // leaves the old stamp and the next start tries again.
                if (_refreshSucceeded) await File.WriteAllTextAsync(_versionFilePath, currentVersion + "_" + _cacheSchemaVersion);
            }
            else
            {
                await LoadCachedItemsAsync();
            }
        }
        catch (Exception)
        {
            try
            {
                // Any failure above (offline, bad JSON, file errors) falls back to the cached file
                // if it exists; errors from that are swallowed too, leaving Items unchanged.
                if (File.Exists(_cacheFilePath)) await LoadCachedItemsAsync();
            }
            catch { }
        }
    }

    private static async Task LoadCachedItemsAsync()
    {
        string cachedJson = await File.ReadAllTextAsync(_cacheFilePath);
        List<BuildItem>? cached = JsonSerializer.Deserialize<List<BuildItem>>(cachedJson);
        // A null or empty result leaves the previous list in place instead of clearing it.
        if (cached is not null && cached.Count > 0) _cachedItems = cached;
    }

    public static async Task RefreshItemsAsync(string? version = null)
    {
        // Cleared first so that an exception anywhere below leaves it false.
        _refreshSucceeded = false;
        try
        {
            if (version is null)
            {
                string versionsJson = await _http.GetStringAsync("https://ddragon.leagueoflegends.com/api/versions.json");
                version = JsonDocument.Parse(versionsJson).RootElement[0].GetString() ?? "14.1.1";
            }
            // Memoised before the download, so the version is kept even if the item fetch then
            // fails.
            _cachedVersion = version;

            // The French locale matters: the description patterns below match French wording.
            string url = $"https://ddragon.leagueoflegends.com/cdn/{version}/data/fr_FR/item.json";
            string json = await _http.GetStringAsync(url);
            using JsonDocument doc = JsonDocument.Parse(json);

            List<BuildItem> items = new();
            JsonElement root = doc.RootElement.GetProperty("data");

            foreach (JsonProperty prop in root.EnumerateObject())
            {
                // Keys of "data" are item ids; a non-numeric key throws and abandons the whole
                // refresh through the catch at the end.
                int id = int.Parse(prop.Name);
                JsonElement item = prop.Value;

                List<string> tags = new();
                string name = item.TryGetProperty("name", out JsonElement n) ? n.GetString() ?? "" : "";
                // Unlike name, image.full is required; an item without it throws and ends the
                // refresh.
                string image = item.GetProperty("image").GetProperty("full").GetString() ?? "";

                if (item.TryGetProperty("tags", out JsonElement tagsEl))
                    foreach (JsonElement tag in tagsEl.EnumerateArray())
                        tags.Add(tag.GetString() ?? "");

                if (item.TryGetProperty("gold", out JsonElement gold) && gold.TryGetProperty("purchasable", out JsonElement purch) && purch.GetBoolean())
                {
                    // A missing inStore flag counts as in store; only an explicit false excludes
                    // the item.
                    if (!item.TryGetProperty("inStore", out JsonElement inStore) || inStore.GetBoolean())
                    {
                        // Summoner's Rift only (map 11): items whose map data does not enable map 11
                        // are skipped; items with no map data at all are kept.
                        if (!item.TryGetProperty("maps", out JsonElement maps) || (maps.TryGetProperty("11", out JsonElement mapVal) && mapVal.GetBoolean()))
                        {
                            // An item with no total price gets a gold cost of 0.
                            int cost = gold.TryGetProperty("total", out JsonElement total) ? total.GetInt32() : 0;
                            if (!string.IsNullOrEmpty(name))
                            {
                                Dictionary<string, double> st = new();
                                if (item.TryGetProperty("stats", out JsonElement statsEl))
                                    foreach (JsonProperty s in statsEl.EnumerateObject())
                                        st[s.Name] = s.Value.GetDouble();

                                // Tenacity, healing/shield multiplier and regeneration are read from the
                                // French description. HTML tags are stripped and entities decoded first,
                                // otherwise the accented words would not match.
                                string description = item.TryGetProperty("description", out JsonElement descEl) ? descEl.GetString() ?? "" : "";
                                if (!string.IsNullOrEmpty(description))
                                {
                                    // Tags are replaced with spaces rather than removed so that
                                    // words on either side stay apart for the patterns.
                                    string scan = WebUtility.HtmlDecode(Regex.Replace(description, @"<[^>]+>", " "));
                                    // tenacity as a fraction (0.15 = +15% tenacity)
                                    Match mT = Regex.Match(scan, @"(\d+)%.*?[Tt]énacité");
                                    // Values already present in the item's stats block take
                                    // priority; the pattern takes the first percentage that
                                    // precedes the word anywhere in the text.
                                    if (mT.Success && !st.ContainsKey("Tenacity"))
                                        st["Tenacity"] = double.Parse(mT.Groups[1].Value) / 100.0;
                                    // healing/shield multiplier as a fraction (0.2 = +20%)
                                    Match mH = Regex.Match(scan, @"(\d+)%.*?(?:soins|boucliers|efficacité des soins)");
                                    if (mH.Success && !st.ContainsKey("PercentHealingMod"))
                                        st["PercentHealingMod"] = double.Parse(mH.Groups[1].Value) / 100.0;

                                    // flat health / mana regeneration ("+X ... régénération ... PV/mana")
                                    Match mReg = Regex.Match(scan, @"\+(\d+(?:[,.]\d+)?).*?régénération.*?(?:vie|PV|santé)");
                                    // A decimal comma is turned into a dot before an invariant
                                    // parse, so "+1,5" becomes 1.5.
                                    if (mReg.Success && !st.ContainsKey("FlatHPRegenMod"))
                                        st["FlatHPRegenMod"] = double.Parse(mReg.Groups[1].Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                    Match mRegMana = Regex.Match(scan, @"\+(\d+(?:[,.]\d+)?).*?régénération.*?mana");
                                    if (mRegMana.Success && !st.ContainsKey("FlatMPRegenMod"))
                                        st["FlatMPRegenMod"] = double.Parse(mRegMana.Groups[1].Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                }

                                List<int> from = new();
                                if (item.TryGetProperty("from", out JsonElement fromEl))
                                    foreach (JsonElement f in fromEl.EnumerateArray())
                                        if (int.TryParse(f.GetString(), out int fid)) from.Add(fid);

                                List<int> into = new();
                                if (item.TryGetProperty("into", out JsonElement intoEl))
                                    foreach (JsonElement i in intoEl.EnumerateArray())
                                        if (int.TryParse(i.GetString(), out int iid)) into.Add(iid);

                                items.Add(new BuildItem
                                {
                                    Id = id, Name = name,
                                    IconUrl = $"https://ddragon.leagueoflegends.com/cdn/{version}/img/item/{image}",
                                    Gold = cost, Tags = tags,
                                    Stats = st,
                                    Description = description,
                                    From = from, Into = into
                                });
                            }
                        }
                    }
                }
            }

            // Ascending by gold; OrderBy is stable, so items with equal cost keep the catalogue
            // order.
            _cachedItems = items.OrderBy(i => i.Gold).ToList();
            // Creates the application data folder on first run, which the stamp write in
            // LoadItemsAsync also relies on since it happens afterwards.
            Directory.CreateDirectory(Path.GetDirectoryName(_cacheFilePath)!);
            // The filtered, sorted list is what LoadCachedItemsAsync later reads back as is.
            await File.WriteAllTextAsync(_cacheFilePath, JsonSerializer.Serialize(_cachedItems));
            _refreshSucceeded = true;
        }
        catch (Exception) { }
    }

    public static List<BuildItem> Search(string query)
    {
        // A blank query returns the Items list itself; otherwise the result is a new list of items
        // whose name contains the query, ignoring case.
        if (string.IsNullOrWhiteSpace(query)) return Items;
        return Items.Where(i => i.Name.Contains(query, StringComparison.OrdinalIgnoreCase)).ToList();
    }
}
