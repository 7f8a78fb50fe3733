/*
 * Builds requests to Supabase Edge Functions under the base URL's /functions/v1/ path, attaching
 * the anon key as apikey plus a bearer token, and turns the responses into JSON. GetAsync backs
 * the Riot helpers and collapses every failure to null. PostFunctionAsync and GetFunctionRawAsync
 * go through SendAndParseAsync and return the status code with any parsed body. The match-id
 * helpers and GetPuuidAsync reuse the raw match responses, reading "matches[].matchId" and
 * "puuid". All instances share one static HttpClient, and the most recently constructed instance
 * is exposed through Instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// Client HTTP pour les Edge Functions Supabase de Wyrm.
    /// - riot-rotation / riot-matches / riot-match-detail : Riot Games API via serveur
    /// Toutes les clés sensibles (Riot API key) vivent uniquement
    /// côté serveur (variables d'environnement Supabase). L'app desktop n'en connaît
    /// aucune.
    /// </summary>
    public class WyrmBackendService
    {
        /// <summary>
        /// Assigned by the constructor, so it refers to the last instance created; it stays null
        /// until one is built.
        /// </summary>
        public static WyrmBackendService? Instance { get; private set; }

        /// <summary>
        /// Static, so every instance and every request reuse one client and its connections.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();

        private readonly string _supabaseUrl;
        private readonly string _anonKey;
        private readonly SupabaseAuthService _auth;

        public WyrmBackendService(string supabaseUrl, string anonKey, SupabaseAuthService auth)
        {
            _supabaseUrl = supabaseUrl.TrimEnd('/');
            _anonKey = anonKey;
            _auth = auth;
            Instance = this;
        }

        /// <summary>
        /// Returns a JsonDocument that the caller must dispose. It returns null on a non-success
        /// status, a network exception or an unparseable body, and these errors only reach Debug
        /// output. Unlike GetFunctionRawAsync, it always appends "?", even when query is empty.
        /// </summary>
        private async Task<JsonDocument?> GetAsync(string fnPath, Dictionary<string, string> query, bool requiresAuth)
        {
            // Only values are escaped and keys are inserted as they are, so {gameName = "A B"}
            // becomes "gameName=A%20B".
            var qs = string.Join("&", query.Select(kv => $"{kv.Key}={Uri.EscapeDataString(kv.Value)}"));
            var url = $"{_supabaseUrl}/functions/v1/{fnPath}?{qs}";

            var req = new HttpRequestMessage(HttpMethod.Get, url);
            req.Headers.Add("apikey", _anonKey);

            // If authentication is not required, or no access token comes back, the anon key is
            // sent as the bearer instead.
            var token = requiresAuth ? await _auth.GetValidAccessTokenAsync() : null;
            var bearer = token ?? _anonKey;
            // If the anon key is empty as well, the request goes out with no Authorization header.
            if (!string.IsNullOrEmpty(bearer))
                req.Headers.Add("Authorization", "Bearer " + bearer);

            try
            {
                var res = await _http.SendAsync(req);
                var body = await res.Content.ReadAsStringAsync();
                if (!res.IsSuccessStatusCode)
                {
                    Debug.WriteLine($"[Wyrm:{fnPath}] HTTP {(int)res.StatusCode}: {body}");
                    return null;
                }
                // A parse failure here is caught below and also yields null.
                return JsonDocument.Parse(body);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Wyrm:{fnPath}] {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Serializes payload with default JsonSerializer options and posts it as UTF-8 JSON. The
        /// status is 0 when the request itself throws.
        /// </summary>
        public async Task<(int statusCode, JsonElement? data)> PostFunctionAsync(string fnPath, object payload, bool requiresAuth = true)
        {
            var url = _supabaseUrl + "/functions/v1/" + fnPath;
            var json = JsonSerializer.Serialize(payload);
            var req = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            req.Headers.Add("apikey", _anonKey);

            var token = requiresAuth ? await _auth.GetValidAccessTokenAsync() : null;
            var bearer = token ?? _anonKey;
            if (!string.IsNullOrEmpty(bearer))
                req.Headers.Add("Authorization", "Bearer " + bearer);

            return await SendAndParseAsync(req, fnPath);
        }

        public async Task<(int statusCode, JsonElement? data)> GetFunctionRawAsync(string fnPath, Dictionary<string, string> query, bool requiresAuth = true)
        {
            var qs = string.Join("&", query.Select(kv => $"{kv.Key}={Uri.EscapeDataString(kv.Value)}"));
            // With an empty query no "?" is added, which differs from GetAsync.
            var url = string.IsNullOrEmpty(qs) ? _supabaseUrl + "/functions/v1/" + fnPath : $"{_supabaseUrl}/functions/v1/{fnPath}?{qs}";

            var req = new HttpRequestMessage(HttpMethod.Get, url);
            req.Headers.Add("apikey", _anonKey);

            var token = requiresAuth ? await _auth.GetValidAccessTokenAsync() : null;
            var bearer = token ?? _anonKey;
            if (!string.IsNullOrEmpty(bearer))
                req.Headers.Add("Authorization", "Bearer " + bearer);

            return await SendAndParseAsync(req, fnPath);
        }

        /// <summary>
        /// The body is parsed whatever the status, so error payloads also reach the caller. A body
        /// that isn't JSON leaves data null but keeps the real status code.
        /// </summary>
        private async Task<(int statusCode, JsonElement? data)> SendAndParseAsync(HttpRequestMessage req, string fnPath)
        {
            try
            {
                var res = await _http.SendAsync(req);
                var body = await res.Content.ReadAsStringAsync();
                JsonElement? data = null;
                // Clone copies the root, so the returned element no longer depends on the parsed
                // document.
                try { data = JsonDocument.Parse(body).RootElement.Clone(); } catch { /* body not JSON */ }
                if (!res.IsSuccessStatusCode)
                    Debug.WriteLine($"[Wyrm:{fnPath}] HTTP {(int)res.StatusCode}: {body}");
                return ((int)res.StatusCode, data);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Wyrm:{fnPath}] {ex.Message}");
                // A status of 0 means no HTTP response was obtained, which no real HTTP status can
                // be.
                return (0, null);
            }
        }

        /// <summary>
        /// Calls riot-rotation without a user token. A failed call or a missing "freeChampionIds"
        /// gives an empty list, while a non-integer entry throws from GetInt32, which nothing here
        /// catches.
        /// </summary>
        public async Task<List<int>> GetFreeRotationIdsAsync(string platform = "euw1")
        {
            using var doc = await GetAsync("riot-rotation", new Dictionary<string, string> { ["platform"] = platform }, requiresAuth: false);
            if (doc == null) return new List<int>();
            var result = new List<int>();
            if (doc.RootElement.TryGetProperty("freeChampionIds", out var ids))
                foreach (var id in ids.EnumerateArray()) result.Add(id.GetInt32());
            return result;
        }

        /// <summary>
        /// Liste brute des matchs via gameName/tagLine (sert aussi à récupérer le puuid).
        /// </summary>
        public async Task<JsonElement?> GetMatchesRawAsync(string gameName, string tagLine, string platform = "euw1", int count = 10, int start = 0)
        {
            using var doc = await GetAsync("riot-matches", new Dictionary<string, string>
            {
                ["gameName"] = gameName,
                ["tagLine"] = tagLine,
                ["platform"] = platform,
                ["count"] = count.ToString(),
                ["start"] = start.ToString()
            }, requiresAuth: true);
            // Clone is required because the using declaration disposes doc on return, which would
            // invalidate its RootElement.
            return doc == null ? null : doc.RootElement.Clone();
        }

        /// <summary>
        /// Liste brute des matchs via puuid (suit un joueur
        /// même s'il a changé son Riot ID).
        /// </summary>
        public async Task<JsonElement?> GetMatchesByPuuidAsync(string puuid, string platform = "euw1", int count = 10, int start = 0)
        {
            using var doc = await GetAsync("riot-matches", new Dictionary<string, string>
            {
                ["puuid"] = puuid,
                ["platform"] = platform,
                ["count"] = count.ToString(),
                ["start"] = start.ToString()
            }, requiresAuth: true);
            return doc == null ? null : doc.RootElement.Clone();
        }

        /// <summary>
        /// Ne retourne QUE la liste de matchIds d'un joueur identifié par son puuid.
        /// </summary>
        public async Task<List<string>> GetMatchIdsByPuuidAsync(string puuid, string platform = "euw1", int count = 10, int start = 0)
        {
            var raw = await GetMatchesByPuuidAsync(puuid, platform, count, start);
            // A failed request and a response without "matches" both give an empty list, so
            // callers cannot tell them apart.
            if (raw == null) return new();
            var result = new List<string>();
            if (raw.Value.TryGetProperty("matches", out var list))
                foreach (var m in list.EnumerateArray())
                    if (m.TryGetProperty("matchId", out var idEl))
                    {
                        var id = idEl.GetString();
                        // Entries without matchId, or with a null or empty id, are skipped.
                        if (!string.IsNullOrEmpty(id)) result.Add(id);
                    }
            return result;
        }

        /// <summary>
        /// Récupère le puuid d'un joueur à partir de son Riot ID (gameName#tagLine).
        /// </summary>
        public async Task<string?> GetPuuidAsync(string riotIdGameName, string platform = "euw1")
        {
            // Expects exactly one '#'. "Name#EUW" gives gameName "Name" and tagLine "EUW", while
            // "Name" or "A#B#C" returns null without sending any request.
            var parts = riotIdGameName.Split('#');
            if (parts.Length != 2) return null;
            // Asks for a single match because only the response's top-level "puuid" is read.
            var raw = await GetMatchesRawAsync(parts[0], parts[1], platform, count: 1);
            return raw == null || !raw.Value.TryGetProperty("puuid", out var p) ? null : p.GetString();
        }

        /// <summary>
        /// Uses the same parsing as GetMatchIdsByPuuidAsync but looks the player up by Riot ID. A
        /// malformed ID returns an empty list without sending a request.
        /// </summary>
        public async Task<List<string>> GetMatchIdsAsync(string riotIdGameName, string platform = "euw1", int count = 10, int start = 0)
        {
            var parts = riotIdGameName.Split('#');
            if (parts.Length != 2) return new();
            var raw = await GetMatchesRawAsync(parts[0], parts[1], platform, count, start);
            if (raw == null) return new();
            var result = new List<string>();
            if (raw.Value.TryGetProperty("matches", out var list))
                foreach (var m in list.EnumerateArray())
                    if (m.TryGetProperty("matchId", out var idEl))
                    {
                        var id = idEl.GetString();
                        if (!string.IsNullOrEmpty(id)) result.Add(id);
                    }
            return result;
        }

        /// <summary>
        /// Requires authentication and returns a detached copy of the whole response, or null on
        /// any failure.
        /// </summary>
        public async Task<JsonElement?> GetMatchDetailAsync(string matchId, string platform = "euw1")
        {
            using var doc = await GetAsync("riot-match-detail", new Dictionary<string, string>
            {
                ["matchId"] = matchId,
                ["platform"] = platform
            }, requiresAuth: true);
            return doc == null ? null : doc.RootElement.Clone();
        }
    }
}
