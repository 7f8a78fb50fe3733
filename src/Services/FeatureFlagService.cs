using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>Valeur et famille d'un drapeau distant.</summary>
public readonly record struct FlagState(bool Value, FlagKind Kind);

/// <summary>
/// Drapeaux distants d'activation des fonctionnalités, lus depuis Supabase
/// PostgREST au démarrage, à chaque début de session de partie et toutes les
/// 5 min, avec un cache disque pour le hors-ligne (la dernière valeur connue
/// fait foi en attendant).
///
/// Seules les familles kill et launch sont retenues. Une clé inconnue vaut
/// activée, sauf les clés fermées au démarrage à froid.
/// </summary>
public static class FeatureFlagService
{
    /// <summary>Fréquence du sondage distant des drapeaux (5 min).</summary>
    public static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(5);

    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(10) };
    private static readonly JsonSerializerOptions _json = new() { PropertyNameCaseInsensitive = true };
    private static Dictionary<string, FlagState> _flags =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Levé dès qu'une valeur change réellement. Pas de levée aux
    /// relectures identiques.</summary>
    public static event Action? FlagsChanged;

    /// <summary>Vrai si au moins un drapeau est connu (cache ou sondage).</summary>
    public static bool HasCatalogue => _flags.Count > 0;

    /// <summary>Lecture du drapeau. Clé vide : activé. Clé inconnue : activé,
    /// sauf les clés fermées au démarrage à froid.</summary>
    public static bool IsEnabled(string key)
        => string.IsNullOrWhiteSpace(key)
            || (_flags.TryGetValue(key, out var state) ? state.Value : !ColdStartClosed.Contains(key));

    /// <summary>Dernière valeur et famille connues ; null si la clé est inconnue.</summary>
    public static FlagState? Get(string key)
        => _flags.TryGetValue(key, out var state) ? state : null;

    /// <summary>Vrai si la famille connue est Launch. Clé inconnue : vrai pour
    /// les clés fermées au démarrage à froid.</summary>
    public static bool IsLaunchFlag(string key)
        => Get(key) is { } state ? state.Kind == FlagKind.Launch : ColdStartClosed.Contains(key);

    /// <summary>Appelé au démarrage : charge le cache disque, puis sonde
    /// Supabase immédiatement, à chaque début de session de partie et toutes
    /// les 5 min.</summary>
    public static void Load()
    {
        LoadFromCache();
        if (_timer == null)
        {
            GameWatcher.SessionStarted += _ => RefreshAsync();
            _timer = new System.Threading.Timer(_ => _ = RefreshAsync(),
                null, RefreshInterval, RefreshInterval);
        }
        _ = RefreshAsync();
    }

    private static System.Threading.Timer? _timer;
    private static SupabaseAuthService? _auth;

    public static void ConfigureAuth(SupabaseAuthService auth) => _auth = auth;

    /// <summary>Rafraîchit le cache local depuis Supabase REST. Silencieux sur
    /// toute erreur réseau : le cache existant fait foi.</summary>
    public static async Task RefreshAsync()
    {
        try
        {
            var url = AppConfig.SupabaseUrl.TrimEnd('/') +
                      "/rest/v1/app_settings?select=key,value,kind";
            var req = new HttpRequestMessage(HttpMethod.Get, url);
            req.Headers.Add("apikey", AppConfig.SupabaseAnonKey);
            var token = _auth == null ? null : await _auth.GetValidAccessTokenAsync();
            req.Headers.Add("Authorization", "Bearer " + (token ?? AppConfig.SupabaseAnonKey));
            var resp = await _http.SendAsync(req);
            if (!resp.IsSuccessStatusCode) return;
            var body = await resp.Content.ReadAsStringAsync();
            var updates = ParseRows(body);
            if (updates.Count == 0) return; // réponse inexploitable => ignorer
            Apply(updates, persist: true);
        }
        catch (Exception ex)
        {
            // Hors ligne / timeout / erreur parsing : cache silencieusement.
            System.Diagnostics.Debug.WriteLine($"[FeatureFlags] {ex.GetType().Name} : {ex.Message}");
        }
    }

    internal static Dictionary<string, FlagState> ParseRows(string json)
    {
        var updates = new Dictionary<string, FlagState>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Array) return updates;
            foreach (var row in doc.RootElement.EnumerateArray())
            {
                if (!row.TryGetProperty("key", out var kEl)) continue;
                var key = kEl.GetString();
                if (string.IsNullOrWhiteSpace(key)) continue;
                var kind = ParseKind(row.TryGetProperty("kind", out var kindEl) ? kindEl.GetString() : null);
                if (kind is FlagKind.Kill or FlagKind.Launch)
                {
                    var raw = row.TryGetProperty("value", out var vEl) ? vEl.GetString() : null;
                    updates[key] = new FlagState(
                        string.Equals(raw, "true", StringComparison.OrdinalIgnoreCase), kind);
                }
            }
        }
        catch (JsonException) { } // réponse inexploitable => ignorer
        return updates;
    }

    internal static FlagKind ParseKind(string? kind) => kind switch
    {
        "kill" => FlagKind.Kill,
        "launch" => FlagKind.Launch,
        "setting" => FlagKind.Setting,
        _ => FlagKind.Unknown
    };

    internal static bool Apply(Dictionary<string, FlagState> rows, bool persist)
    {
        var previous = _flags;
        bool changed = previous.Count != rows.Count
            || rows.Any(kv => !previous.TryGetValue(kv.Key, out var old) || old.Value != kv.Value.Value);
        _flags = rows;
        if (persist) SaveToCache(rows);
        if (changed) FlagsChanged?.Invoke();
        return changed;
    }

    internal static void LoadFromCache()
    {
        try
        {
            if (!File.Exists(CachePath)) return;
            var rows = ParseRows(File.ReadAllText(CachePath));
            if (rows.Count > 0) Apply(rows, persist: false);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[FeatureFlags] {ex.GetType().Name} : {ex.Message}");
        }
    }

    /// <summary>Court-circuit des chemins de fichier (CacheDir/CachePath) en test
    /// unitaire : on passe un dossier temp au lieu de %APPDATA%\WyrmForge.</summary>
    internal static string? CacheDirOverride { get; set; }
    private static string CacheDir => CacheDirOverride
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SyvaRex");
    internal static string CachePath => Path.Combine(CacheDir, "flags.json");

    private static void SaveToCache(Dictionary<string, FlagState> rows)
    {
        try
        {
            Directory.CreateDirectory(CacheDir);
            var snapshot = rows
                .Select(kv => new { key = kv.Key, value = kv.Value.Value ? "true" : "false",
                    kind = kv.Value.Kind == FlagKind.Launch ? "launch" : "kill" })
                .ToList();
            File.WriteAllText(CachePath, JsonSerializer.Serialize(snapshot,
                new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[FeatureFlags] {ex.GetType().Name} : {ex.Message}");
        }
    }

    internal static void ResetForTests()
    {
        _flags = new Dictionary<string, FlagState>(StringComparer.OrdinalIgnoreCase);
        _auth = null;
        FlagsChanged = null;
    }

    private static readonly HashSet<string> ColdStartClosed = new(
        new[] { "shop_enabled", "cosmetics_enabled", "scenarios_enabled",
            "minimap_structure_detection_enabled",
            "overlay_show_nexus_turret_timers" },
        StringComparer.OrdinalIgnoreCase);
}
