/*
 * Loads shared jungle paths from a remote REST API into a static in-memory list, copies a chosen
 * one into the local path store, and publishes new paths. LoadAsync fills _paths through
 * MapFromDto, which turns the raw JSON columns into element and stroke lists; the like and save
 * counters are bumped through RPC endpoints. Reads and counters use _http, which sends the
 * anonymous key as its bearer token. Publishing needs ConfigureAuth to have been called first: it
 * sends the signed-in user's JWT on _authHttp, and without an auth service or a token it returns
 * the not-signed-in error.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;


namespace Logiciel_Assistant_LOL.Services;


/// <summary>
/// Shared path as read from the server, with its like and save counters. It is separate from the
/// locally stored JunglePath that SaveLocally builds from it.
/// </summary>
public class WorkshopJunglePath
{
    public Guid Id { get; set; }
    public string Titre { get; set; } = "";
    public string Description { get; set; } = "";
    public string CreatorName { get; set; } = "";
    public string Champion { get; set; } = "";
    /// <summary>
    /// "Blue" is also the value MapFromDto uses when the server sends no side.
    /// </summary>
    public string Side { get; set; } = "Blue";
    public string Patch { get; set; } = "";
    public List<PathElement> Elements { get; set; } = new();
    public List<PathStroke> Strokes { get; set; } = new();
    public int Likes { get; set; }
    public int Saves { get; set; }
    public DateTime CreatedAt { get; set; }
}

public static class JungleWorkshopService
{
    /// <summary>
    /// Every request on this client carries the anonymous key both as apikey and as bearer token,
    /// so it acts as no particular user.
    /// </summary>
    private static readonly HttpClient _http = CreateClient();
    /// <summary>
    /// Case-insensitive matching lets the camelCase or PascalCase element and stroke JSON bind, and
    /// null properties are left out of published bodies.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// Replaced as a whole by each LoadAsync; it stays empty until the first successful load.
    /// </summary>
    private static List<WorkshopJunglePath> _paths = new();

    /// <summary>
    /// Returns the live list, so a caller holding it keeps the old list after the next LoadAsync
    /// assigns a new one.
    /// </summary>
    public static List<WorkshopJunglePath> Paths => _paths;

    private static HttpClient CreateClient() => new()
    {
        DefaultRequestHeaders =
        {
            { "apikey",        AppConfig.SupabaseAnonKey },
            { "Authorization", $"Bearer {AppConfig.SupabaseAnonKey}" },
        },
    };

    private static string BaseUrl => AppConfig.SupabaseUrl;
    private static string AnonKey => AppConfig.SupabaseAnonKey;

    private static SupabaseAuthService? _auth;
    /// <summary>
    /// Has no default headers, so the per-request user token in AuthRequestAsync is the only
    /// Authorization header sent.
    /// </summary>
    private static readonly HttpClient _authHttp = new();

    /// <summary>Relie le service à l'auth email. Les publications utilisent le
    /// JWT de l'utilisateur — l'identité est le compte, non un texte.</summary>
    public static void ConfigureAuth(SupabaseAuthService auth) => _auth = auth;

    /// <summary>
    /// Returns null when no auth service is configured or it yields no token; callers treat null as
    /// "not signed in". Otherwise the request carries the anonymous key as apikey and the user's
    /// JWT as bearer.
    /// </summary>
    private static async Task<HttpRequestMessage?> AuthRequestAsync(HttpMethod method, string url)
    {
        if (_auth == null) return null;
        var token = await _auth.GetValidAccessTokenAsync();
        if (string.IsNullOrEmpty(token)) return null;

        var req = new HttpRequestMessage(method, url);
        req.Headers.Add("apikey", AnonKey);
        req.Headers.Add("Authorization", $"Bearer {token}");
        return req;
    }

    // ── Fetch ────────────────────────────────────────────────────
    public static async Task LoadAsync()
    {
        // Fetches every column of every row, newest first, so Paths keeps that order.
        var url = $"{BaseUrl}/rest/v1/workshop_junglepaths?order=created_at.desc&select=*";
        var json = await _http.GetStringAsync(url);
        // A JSON null body gives an empty list. Network and parse errors are not caught here and
        // reach the caller, and _paths then keeps its previous content.
        var dtos = JsonSerializer.Deserialize<List<JunglePathDto>>(json, _json) ?? new();
        _paths = dtos.Select(MapFromDto).ToList();
    }

    public static async Task IncrementLikesAsync(Guid pathId)
    {
        try
        {
            // The anonymous object serializes to a body with a single path_id field, which the RPC
            // reads as its argument.
            var body    = System.Text.Json.JsonSerializer.Serialize(new { path_id = pathId });
            var content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
            await _http.PostAsync(
                $"{BaseUrl}/rest/v1/rpc/increment_jp_likes", content);
            // Updates the cached copy so the shown count changes without a reload.
            var p = _paths.FirstOrDefault(x => x.Id == pathId);
            if (p != null) p.Likes++;
        }
        catch (Exception) { }
    }

    public static async Task IncrementSavesAsync(Guid pathId)
    {
        try
        {
            var body = System.Text.Json.JsonSerializer.Serialize(new { path_id = pathId });
            var content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
            await _http.PostAsync(
                $"{BaseUrl}/rest/v1/rpc/increment_jp_saves", content);
        }
        catch (Exception) { }
    }

    // ── Telecharger ──────────────────────────────────────────────
    public static void SaveLocally(WorkshopJunglePath path)
    {
        // Builds a fresh local path that is inactive and flagged as coming from the workshop;
        // CreatedAt is the download time, not the publish time.
        var jp = new JunglePath
        {
            Name = path.Titre,
            Champion = path.Champion,
            Side = path.Side,
            Creator = path.CreatorName,
            IsFromWorkshop = true,
            IsActive = false,
            CreatedAt = DateTime.Now,
        };

        // Elements and strokes are copied into new objects, so later local edits leave the cached
        // workshop entry untouched.
        jp.Elements = path.Elements.Select(e => new PathElement
        {
            Type = e.Type,
            Label = e.Label,
            X = e.X,
            Y = e.Y,
            Order = e.Order,
            HasSmite = e.HasSmite,
        }).ToList();

        jp.Strokes = path.Strokes.Select(s => new PathStroke
        {
            Color = s.Color,
            Thickness = s.Thickness,
            Points = s.Points.ToList(),
        }).ToList();

        // Strokes are normalized before Add so the stored copy is in the form the local service
        // expects.
        JunglePathService.NormalizeLegacyStrokes(jp);
        JunglePathService.Add(jp);
        // Fire-and-forget: the save counter is bumped in the background, and IncrementSavesAsync
        // swallows its own errors, so a failure never reaches the download.
        _ = IncrementSavesAsync(path.Id);
    }

    // Indique si un chemin de workshop a déjà été téléchargé localement
    // (même titre, créateur et champion).
    public static bool IsAlreadySaved(WorkshopJunglePath path) =>
        JunglePathService.Paths.Any(p => p.IsFromWorkshop
            && p.Name == path.Titre
            && p.Creator == path.CreatorName
            && p.Champion == path.Champion);

    // ── Publier ──────────────────────────────────────────────────
    public static async Task<(bool success, string error)> PublishAsync(
        string titre, string description, string creatorName,
        string champion, string side, string patch,
        List<PathElement> elements, List<PathStroke> strokes)
    {
        try
        {
            // A null request means no auth service or no valid token, and nothing is sent.
            var request = await AuthRequestAsync(HttpMethod.Post,
                $"{BaseUrl}/rest/v1/workshop_junglepaths");
            if (request == null)
                return (false, Loc.I.T.Strategy.Workshop.Errors.NotSignedInPublish);

            // The property names become the JSON keys, and creator_name is named explicitly to
            // match the snake_case column.
            var body = new
            {
                titre,
                description,
                creator_name = creatorName,
                champion,
                side,
                patch,
                elements = System.Text.Json.JsonSerializer.SerializeToElement(elements, _json),
                strokes = System.Text.Json.JsonSerializer.SerializeToElement(strokes, _json),
            };

            request.Content = new StringContent(
                System.Text.Json.JsonSerializer.Serialize(body, _json), Encoding.UTF8, "application/json");
            // Asks the server not to echo the inserted row, so a success has no body to read.
            request.Headers.Add("Prefer", "return=minimal");

            var response = await _authHttp.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                // On failure the raw response body is returned as the error text.
                var err = await response.Content.ReadAsStringAsync();
                return (false, err);
            }

            return (true, "");
        }
        catch (Exception ex) { return (false, ex.Message); }
    }

    /// <summary>
    /// Reads and writes the creator name held by WorkshopService, so both workshops share one
    /// value.
    /// </summary>
    public static string CreatorName
    {
        get => WorkshopService.CreatorName;
        set => WorkshopService.CreatorName = value;
    }

    // ── Mapping ──────────────────────────────────────────────────

    private static WorkshopJunglePath MapFromDto(JunglePathDto dto)
    {
        var elements = new List<PathElement>();
        var strokes = new List<PathStroke>();

        try
        {
            // A missing or null column is not an Array, so the list stays empty. A malformed array
            // is swallowed by the empty catch, so one bad row does not stop the others from
            // loading.
            if (dto.Elements.ValueKind == System.Text.Json.JsonValueKind.Array)
                elements = System.Text.Json.JsonSerializer.Deserialize<List<PathElement>>(
                    dto.Elements.GetRawText(), _json) ?? new();
        } catch { }

        try
        {
            if (dto.Strokes.ValueKind == System.Text.Json.JsonValueKind.Array)
                strokes = System.Text.Json.JsonSerializer.Deserialize<List<PathStroke>>(
                    dto.Strokes.GetRawText(), _json) ?? new();
        } catch { }

        return new WorkshopJunglePath
        {
            Id = dto.Id,
            Titre = dto.Titre,
            Description = dto.Description,
            CreatorName = dto.CreatorName,
            Champion = dto.Champion,
            Side = dto.Side ?? "Blue",
            Patch = dto.Patch ?? "",
            Elements = elements,
            Strokes = strokes,
            Likes = dto.Likes,
            Saves = dto.Saves,
            CreatedAt = dto.CreatedAt,
        };
    }

    // ── DTOs ─────────────────────────────────────────────────────

    private class JunglePathDto
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }
        [JsonPropertyName("titre")]
        public string Titre { get; set; } = "";
        [JsonPropertyName("description")]
        public string Description { get; set; } = "";
        [JsonPropertyName("creator_name")]
        public string CreatorName { get; set; } = "";
        [JsonPropertyName("champion")]
        public string Champion { get; set; } = "";
        [JsonPropertyName("side")]
        public string? Side { get; set; }
        [JsonPropertyName("patch")]
        public string? Patch { get; set; }
        /// <summary>
        /// Kept as raw JsonElement so MapFromDto can check the value kind before deserializing.
        /// </summary>
        [JsonPropertyName("elements")]
        public JsonElement Elements { get; set; }
        [JsonPropertyName("strokes")]
        public JsonElement Strokes { get; set; }
        [JsonPropertyName("likes")]
        public int Likes { get; set; }
        [JsonPropertyName("saves")]
        public int Saves { get; set; }
        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }
    }
}
