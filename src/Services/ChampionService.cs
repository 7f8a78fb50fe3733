/*
 * Keeps an in-memory champion list from the Data Dragon CDN (French locale), cached as JSON under
 * the user's application-data folder. LoadAsync must run first: it reads the published version
 * list, reuses the cache when the stored version-plus-schema stamp matches, and otherwise
 * downloads and re-caches through RefreshAsync. If anything fails, it falls back to the cached
 * file. GetByName, Search and GetCurrentVersion read the shared _champions and _currentVersion
 * fields that loading fills. GetChampionDetailAsync downloads one champion's detail file on
 * demand, reusing the stored version or fetching it through ResolveVersionAsync.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace Logiciel_Assistant_LOL.Services;

public static class ChampionService
{
    /// <summary>
    /// One client instance serves every request in this class: the version list, the champion list
    /// and each detail file.
    /// </summary>
    private static readonly HttpClient _http = new HttpClient();
    /// <summary>
    /// Only ever replaced by whole-list assignment and never changed in place, so a list already
    /// handed out through Champions or Search stays as it was after a reload.
    /// </summary>
    private static List<ChampionData> _champions = new List<ChampionData>();
    /// <summary>
    /// Stays empty until a version list has been parsed, either by LoadAsync or by
    /// ResolveVersionAsync.
    /// </summary>
    private static string _currentVersion = "";

    /// <summary>
    /// Cache and version stamp share one folder under the roaming application-data directory.
    /// RefreshAsync creates that folder before the cache write.
    /// </summary>
    private static readonly string _cacheFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Logiciel-Assistant-LOL", "champions_cache.json");

    private static readonly string _versionFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Logiciel-Assistant-LOL", "champions_version.txt");

    // Cache schema version, stored next to the Data Dragon version. Changing it makes the
    // next LoadAsync() re-download the champion list once via RefreshAsync.
    const string _cacheSchemaVersion = "3";

    /// <summary>
    /// Returns the live shared list itself, not a copy. It is empty until a load succeeds.
    /// </summary>
    public static List<ChampionData> Champions => _champions;

    public static async Task LoadAsync()
    {
        try
        {
            // Fetch latest version from Data Dragon API
            var versionsJson = await _http.GetStringAsync("https://ddragon.leagueoflegends.com/api/versions.json");
            var versionsDoc = JsonDocument.Parse(versionsJson);
            // Index 0 of the versions array is taken as the current version. A JSON null becomes
            // an empty string.
            var currentVersion = versionsDoc.RootElement[0].GetString() ?? "";
            _currentVersion = currentVersion;

            string localVersion = "";
            if (File.Exists(_versionFilePath))
            {
                localVersion = await File.ReadAllTextAsync(_versionFilePath);
            }

            // The stamp is the Data Dragon version, an underscore, then the schema version. With
            // version V and schema "3", the file must contain exactly "V_3", so a change to either
            // one forces a refresh.
            if (localVersion == currentVersion + "_" + _cacheSchemaVersion && File.Exists(_cacheFilePath))
            {
                await LoadCachedListAsync();
                return;
            }

            // Cache is stale or missing, refresh it
            await RefreshAsync(currentVersion);
            // The stamp is written only after RefreshAsync has finished without throwing, so a
            // failed download never marks the cache as current.
            await File.WriteAllTextAsync(_versionFilePath, currentVersion + "_" + _cacheSchemaVersion);
        }
        catch (Exception)
        {
            // Offline or download failed: fall back to the last cached list
            try
            {
                // Reloads from disk only when nothing is loaded yet, so a list already in memory
                // is kept. Errors while reading the cache are swallowed and leave the list empty.
                if (_champions.Count == 0 && File.Exists(_cacheFilePath)) await LoadCachedListAsync();
            }
            catch { }
        }
    }

    /// <summary>
    /// A missing, null or empty deserialized list leaves _champions untouched. Read or parse errors
    /// propagate to the caller.
    /// </summary>
    private static async Task LoadCachedListAsync()
    {
        var cachedJson = await File.ReadAllTextAsync(_cacheFilePath);
        var cachedList = JsonSerializer.Deserialize<List<ChampionData>>(cachedJson);
        if (cachedList != null && cachedList.Count > 0)
        {
            _champions = cachedList;
        }
    }

    private static async Task RefreshAsync(string version)
    {
        var url = $"https://ddragon.leagueoflegends.com/cdn/{version}/data/fr_FR/champion.json";
        var json = await _http.GetStringAsync(url);
        var doc = JsonDocument.Parse(json);
        var list = new List<ChampionData>();

        var dataObj = doc.RootElement.GetProperty("data");
        // Each property of "data" is one champion, and its property name becomes the Id.
        foreach (var prop in dataObj.EnumerateObject())
        {
            var champObj = prop.Value;
            
            // Extract native stats dictionary
            var stats = new Dictionary<string, double>();
            if (champObj.TryGetProperty("stats", out var statsElement))
            {
                foreach (var stat in statsElement.EnumerateObject())
                {
                    // GetDouble throws on a non-numeric stat. That aborts the whole refresh, and
                    // LoadAsync then falls back to the cache.
                    stats[stat.Name] = stat.Value.GetDouble();
                }
            }
            
            // Extract roles/tags (Tank, Mage, etc.)
            var roles = new List<string>();
            if (champObj.TryGetProperty("tags", out var tagsElement) && tagsElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var tag in tagsElement.EnumerateArray())
                {
                    var tagStr = tag.GetString();
                    if (tagStr != null) roles.Add(tagStr);
                }
            }
            
            // A champion without info.difficulty keeps 0.
            int difficulty = 0;
            if (champObj.TryGetProperty("info", out var infoElement) && infoElement.TryGetProperty("difficulty", out var diffElement))
            {
                difficulty = diffElement.GetInt32();
            }

            string imageFull = "";
            if (champObj.TryGetProperty("image", out var imageElement) && imageElement.TryGetProperty("full", out var fullElement))
            {
                imageFull = fullElement.GetString() ?? "";
            }

            list.Add(new ChampionData
            {
                Id = prop.Name,
                NumericKey = champObj.TryGetProperty("key", out var keyElement) ? keyElement.GetString() ?? "" : "",
                Name = champObj.TryGetProperty("name", out var nameElement) ? nameElement.GetString() ?? "" : "",
                Title = champObj.TryGetProperty("title", out var titleElement) ? titleElement.GetString() ?? "" : "",
                IconUrl = $"https://ddragon.leagueoflegends.com/cdn/{version}/img/champion/{prop.Name}.png",
                Tags = roles,
                Difficulty = difficulty,
                ImageFull = imageFull,
                Stats = stats
            });
        }

        // Sorting by display name fixes the order that Search and GetByName walk.
        _champions = list.OrderBy(c => c.Name).ToList();
        
        // Save to cache
        Directory.CreateDirectory(Path.GetDirectoryName(_cacheFilePath)!);
        await File.WriteAllTextAsync(_cacheFilePath, JsonSerializer.Serialize(_champions));
    }

    /// <summary>
    /// Compares case-insensitively against both display name and Id, so "missfortune" would match
    /// an Id of "MissFortune". The first hit in name order wins, and no match returns null.
    /// </summary>
    public static ChampionData? GetByName(string name)
    {
        return _champions.FirstOrDefault(c => 
            c.Name.Equals(name, StringComparison.OrdinalIgnoreCase) || 
            c.Id.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An empty or whitespace query returns the shared list itself. Otherwise a new list of
    /// name-only matches is built, and Ids are not searched.
    /// </summary>
    public static List<ChampionData> Search(string query)
    {
        if (string.IsNullOrWhiteSpace(query))
            return _champions;

        return _champions.Where(c => 
            c.Name.Contains(query, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    public static string GetCurrentVersion() => _currentVersion;

    /// <summary>
    /// Fetches the per-champion detail file (Data Dragon) — base stats, lore, abilities,
    /// skins and ally/enemy tips. Returns null if the request or parsing fails.
    /// </summary>
    public static async Task<ChampionDetail?> GetChampionDetailAsync(string id)
    {
        try
        {
            // Data Dragon version is needed for real asset URLs (passive/spell icons, splash
            // size variants). _currentVersion is normally already set by the champion list's
            // LoadAsync(); fall back to a fresh fetch if this is somehow called first.
            var version = string.IsNullOrEmpty(_currentVersion) ? await ResolveVersionAsync() : _currentVersion;

            var url = $"https://ddragon.leagueoflegends.com/cdn/{version}/data/fr_FR/champion/{id}.json";
            var json = await _http.GetStringAsync(url);
            using var doc = JsonDocument.Parse(json);

            // The lookup inside "data" uses the id exactly as passed, so its case must match the
            // key in the file, or null is returned.
            if (!doc.RootElement.TryGetProperty("data", out var dataObj) ||
                !dataObj.TryGetProperty(id, out var c))
                return null;

            var detail = new ChampionDetail
            {
                Id = id,
                Name = c.TryGetProperty("name", out var nameEl) ? nameEl.GetString() ?? "" : "",
                Title = c.TryGetProperty("title", out var titleEl) ? titleEl.GetString() ?? "" : "",
                Partype = c.TryGetProperty("partype", out var ptypeEl) ? ptypeEl.GetString() ?? "" : "",
                SplashUrl = $"https://ddragon.leagueoflegends.com/cdn/img/champion/splash/{id}_0.jpg",
                Lore = c.TryGetProperty("lore", out var loreEl) ? loreEl.GetString() ?? "" : ""
            };

            if (c.TryGetProperty("info", out var infoEl))
            {
                detail.Attack = infoEl.TryGetProperty("attack", out var a) ? a.GetInt32() : 0;
                detail.Defense = infoEl.TryGetProperty("defense", out var d) ? d.GetInt32() : 0;
                detail.Magic = infoEl.TryGetProperty("magic", out var m) ? m.GetInt32() : 0;
                detail.Difficulty = infoEl.TryGetProperty("difficulty", out var diff) ? diff.GetInt32() : 0;
            }

            // Numbers are copied into the Stats dictionary that the new ChampionDetail carries,
            // keyed by stat name.
            if (c.TryGetProperty("stats", out var statsEl))
            {
                foreach (var stat in statsEl.EnumerateObject())
                    detail.Stats[stat.Name] = stat.Value.GetDouble();
            }

            // The passive is added only when it has image.full. Because it is added before the
            // spells, Spells reads P, Q, W, E, R when all are present.
            if (c.TryGetProperty("passive", out var passiveEl) &&
                passiveEl.TryGetProperty("image", out var passiveImg) &&
                passiveImg.TryGetProperty("full", out var passiveFull))
            {
                detail.Spells.Add(new ChampionSpell
                {
                    Slot = "P",
                    Name = passiveEl.TryGetProperty("name", out var pn) ? pn.GetString() ?? "" : "",
                    ImageUrl = $"https://ddragon.leagueoflegends.com/cdn/{version}/img/passive/{passiveFull.GetString()}",
                    Description = passiveEl.TryGetProperty("description", out var pd) ? pd.GetString() ?? "" : ""
                });
            }

            // Slot letters follow array position. The loop stops after four entries, so letters[i]
            // never goes past index 3.
            string[] letters = { "Q", "W", "E", "R" };
            if (c.TryGetProperty("spells", out var spellsEl) && spellsEl.ValueKind == JsonValueKind.Array)
            {
                int i = 0;
                foreach (var spell in spellsEl.EnumerateArray())
                {
                    if (i >= 4) break;
                    // A spell without image.full still gets an entry, but its ImageUrl ends with
                    // an empty file name.
                    var img = spell.TryGetProperty("image", out var imgEl) && imgEl.TryGetProperty("full", out var fullEl)
                        ? fullEl.GetString() ?? "" : "";
                    detail.Spells.Add(new ChampionSpell
                    {
                        Slot = letters[i],
                        Name = spell.TryGetProperty("name", out var sn) ? sn.GetString() ?? "" : "",
                        // CDN route is /img/spell/.
                        ImageUrl = $"https://ddragon.leagueoflegends.com/cdn/{version}/img/spell/{img}",
                        Cooldown = spell.TryGetProperty("cooldownBurn", out var cd) ? cd.GetString() ?? "" : "",
                        Cost = spell.TryGetProperty("costBurn", out var cost) ? cost.GetString() ?? "" : "",
                        Range = spell.TryGetProperty("rangeBurn", out var range) ? range.GetString() ?? "" : "",
                        Description = spell.TryGetProperty("description", out var sd) ? sd.GetString() ?? "" : ""
                    });
                    i++;
                }
            }

            if (c.TryGetProperty("allytips", out var allyEl) && allyEl.ValueKind == JsonValueKind.Array)
            {
                foreach (var tip in allyEl.EnumerateArray())
                {
                    var t = tip.GetString();
                    // Null, empty or whitespace-only tips are dropped, and the same rule applies
                    // to enemy tips below.
                    if (!string.IsNullOrWhiteSpace(t)) detail.AllyTips.Add(t);
                }
            }
            if (c.TryGetProperty("enemytips", out var enemyEl) && enemyEl.ValueKind == JsonValueKind.Array)
            {
                foreach (var tip in enemyEl.EnumerateArray())
                {
                    var t = tip.GetString();
                    if (!string.IsNullOrWhiteSpace(t)) detail.EnemyTips.Add(t);
                }
            }

            if (c.TryGetProperty("skins", out var skinsEl) && skinsEl.ValueKind == JsonValueKind.Array)
            {
                foreach (var skin in skinsEl.EnumerateArray())
                {
                    // A missing num defaults to 0, which points at the base splash.
                    var num = skin.TryGetProperty("num", out var numEl) ? numEl.GetInt32() : 0;
                    var name = skin.TryGetProperty("name", out var snEl) ? snEl.GetString() ?? "" : "";
                    detail.Skins.Add(new ChampionSkin
                    {
                        Num = num,
                        Name = name == "default" || string.IsNullOrWhiteSpace(name) ? "Classique" : name,
                        SplashUrl = $"https://ddragon.leagueoflegends.com/cdn/img/champion/splash/{id}_{num}.jpg"
                    });
                }
            }

            return detail;
        }
        catch
        {
            return null;
        }
    }

    private static async Task<string> ResolveVersionAsync()
    {
        try
        {
            var versionsJson = await _http.GetStringAsync("https://ddragon.leagueoflegends.com/api/versions.json");
            // Stores the result in the shared field, so later detail calls reuse it without
            // fetching again. On failure the previous value is kept and returned.
            _currentVersion = JsonDocument.Parse(versionsJson).RootElement[0].GetString() ?? "";
        }
        catch { }
        return _currentVersion;
    }
}
