/*
 * Reads, creates, updates and deletes rows of a shared scenarios table through PostgREST calls
 * that carry the signed-in user's bearer token. Every call builds its request through
 * AuthRequestAsync. When no valid token is available, that helper returns null and the caller
 * gives up without sending. HTTP error statuses and exceptions become the same fallback values: an
 * empty list, null or false. A caller therefore cannot tell an empty table from a failed call. The
 * constructor stores itself in the static Instance, so the most recently built service is the one
 * exposed there.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Scénarios de planification partagés dans l'équipe (PostgREST + JWT).
/// </summary>
public class ScenarioService
{
    /// <summary>
    /// One client is shared by every instance and reused for each request.
    /// </summary>
    private static readonly HttpClient _http = new();
    /// <summary>
    /// Case-insensitive reading lets response properties bind whatever their casing. Null values
    /// are dropped when writing, so a null Name, Allies or Drawings is left out of POST and PATCH
    /// bodies instead of being sent as null.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    private readonly string _supabaseUrl;
    private readonly string _anonKey;
    private readonly SupabaseAuthService _auth;
    public const string MapImageUrl = "https://ddragon.leagueoflegends.com/cdn/16.20.1/img/map/map11.png";

    public static ScenarioService? Instance { get; private set; }

    public ScenarioService(string supabaseUrl, string anonKey, SupabaseAuthService auth)
    {
        // Trailing slashes are removed so the "/rest/v1/..." paths appended later never produce a
        // double slash.
        _supabaseUrl = supabaseUrl.TrimEnd('/');
        _anonKey = anonKey;
        _auth = auth;
        // Each construction overwrites Instance, so the last service created wins.
        Instance = this;
    }

    /// <summary>
    /// Returns null instead of throwing when the auth service yields no token. Otherwise the
    /// request carries both the anon apikey header and the bearer token.
    /// </summary>
    private async Task<HttpRequestMessage?> AuthRequestAsync(HttpMethod method, string url)
    {
        var token = await _auth.GetValidAccessTokenAsync();
        if (string.IsNullOrEmpty(token)) return null;
        var req = new HttpRequestMessage(method, url);
        req.Headers.Add("apikey", _anonKey);
        req.Headers.Add("Authorization", $"Bearer {token}");
        return req;
    }

    public async Task<List<Scenario>> GetScenariosAsync()
    {
        try
        {
            // Only the listed columns are selected, ordered newest first by created_at.
            var req = await AuthRequestAsync(HttpMethod.Get,
                $"{_supabaseUrl}/rest/v1/scenarios?select=id,name,allies,drawings,created_at&order=created_at.desc");
            if (req == null) return [];

            var res = await _http.SendAsync(req);
            var body = await res.Content.ReadAsStringAsync();
            if (!res.IsSuccessStatusCode) return [];
            // A body of JSON null deserializes to null, which becomes an empty list.
            return JsonSerializer.Deserialize<List<Scenario>>(body, _json) ?? [];
        }
        catch (Exception) { return []; }
    }

    public async Task<Scenario?> CreateScenarioAsync(Scenario scenario)
    {
        try
        {
            // The owner id is sent in the body, so a create is refused locally when no user is
            // signed in.
            var userId = _auth.CurrentUser?.Id;
            if (string.IsNullOrEmpty(userId)) return null;

            var req = await AuthRequestAsync(HttpMethod.Post, $"{_supabaseUrl}/rest/v1/scenarios");
            if (req == null) return null;
            // This asks the server to return the inserted row as a JSON array. Without it the
            // response carries no row, and the method would return null even on success.
            req.Headers.Add("Prefer", "return=representation");
            var body = new { user_id = userId, name = scenario.Name, allies = scenario.Allies, drawings = scenario.Drawings };
            req.Content = new StringContent(JsonSerializer.Serialize(body, _json), Encoding.UTF8, "application/json");

            var res = await _http.SendAsync(req);
            var resBody = await res.Content.ReadAsStringAsync();
            if (!res.IsSuccessStatusCode) return null;
            var list = JsonSerializer.Deserialize<List<Scenario>>(resBody, _json);
            // The first element is the created row with the values the server filled in. An empty
            // or null array gives null.
            return list?.Count > 0 ? list[0] : null;
        }
        catch (Exception) { return null; }
    }

    public async Task<bool> UpdateScenarioAsync(Scenario scenario)
    {
        // A scenario without an Id is never sent, because the eq filter needs it.
        if (string.IsNullOrEmpty(scenario.Id)) return false;
        try
        {
            // The escaped id in an eq filter limits the patch to that row. user_id is not in the
            // body, so the owner is left as stored.
            var req = await AuthRequestAsync(HttpMethod.Patch,
                $"{_supabaseUrl}/rest/v1/scenarios?id=eq.{Uri.EscapeDataString(scenario.Id)}");
            if (req == null) return false;
            var body = new { name = scenario.Name, allies = scenario.Allies, drawings = scenario.Drawings };
            req.Content = new StringContent(JsonSerializer.Serialize(body, _json), Encoding.UTF8, "application/json");
            var res = await _http.SendAsync(req);
            // On failure the error body is read and then discarded.
            if (!res.IsSuccessStatusCode) await res.Content.ReadAsStringAsync();
            return res.IsSuccessStatusCode;
        }
        catch (Exception) { return false; }
    }

    public async Task<bool> DeleteScenarioAsync(string id)
    {
        if (string.IsNullOrEmpty(id)) return false;
        try
        {
            // The same escaped eq filter limits the delete to the row with this id.
            var req = await AuthRequestAsync(HttpMethod.Delete,
                $"{_supabaseUrl}/rest/v1/scenarios?id=eq.{Uri.EscapeDataString(id)}");
            if (req == null) return false;
            var res = await _http.SendAsync(req);
            if (!res.IsSuccessStatusCode) await res.Content.ReadAsStringAsync();
            return res.IsSuccessStatusCode;
        }
        catch (Exception) { return false; }
    }
}
