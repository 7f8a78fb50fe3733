using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;


namespace Logiciel_Assistant_LOL.Services;


public class WorkshopBuild
{
    public Guid Id { get; set; }
    public string Titre { get; set; } = "";
    public string Description { get; set; } = "";
    public string CreatorName { get; set; } = "";
    public string? CreatorId { get; set; }
    public string Champion { get; set; } = "";
    public string Role { get; set; } = "";
    public string Patch { get; set; } = "";
    public List<BuildBlock> Items { get; set; } = new();
    public RuneConfig Runes { get; set; } = new();
    public int Likes { get; set; }
    public int Saves { get; set; }
    public DateTime CreatedAt { get; set; }
}

/// <summary>Règles des ♥ du Workshop : un ♥ par compte, jamais sur son propre build.</summary>
public static class WorkshopLikes
{
    public enum Availability { Likeable, SignedOut, Own }

    public enum ErrorKind { Unavailable, Own, SignedOut, Failed }

    public static Availability Resolve(string? currentUserId, string? creatorId)
    {
        if (string.IsNullOrEmpty(currentUserId)) return Availability.SignedOut;
        if (string.Equals(currentUserId, creatorId, StringComparison.OrdinalIgnoreCase)) return Availability.Own;
        return Availability.Likeable;
    }
}

public static class WorkshopService
{
    private static readonly HttpClient _http = CreateClient();
    private static readonly JsonSerializerOptions _json = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    private static List<WorkshopBuild> _builds = new();
    private static HashSet<Guid> _liked = new();

    public static List<WorkshopBuild> Builds => _builds;

    /// <summary>Pseudo remémorisé entre deux publications (builds et jungle paths).</summary>
    public static string CreatorName { get; set; } = "";

    public static string? CurrentUserId => _auth?.CurrentUser?.Id;

    /// <summary>Vrai quand la table des ♥ est injoignable : les boutons ♥ sont grisés.</summary>
    public static bool LikesUnavailable { get; private set; }

    private static HttpClient CreateClient() => new()
    {
        DefaultRequestHeaders =
        {
            { "apikey",        AppConfig.SupabaseAnonKey },
            { "Authorization", $"Bearer {AppConfig.SupabaseAnonKey}" },
        },
    };

    private static string BaseUrl => AppConfig.SupabaseUrl;

    private static SupabaseAuthService? _auth;
    private static readonly HttpClient _authHttp = new();

    /// <summary>Relie le service à l'auth email. Publier, dépublier et aimer
    /// utilisent le JWT de l'utilisateur.</summary>
    public static void ConfigureAuth(SupabaseAuthService auth) => _auth = auth;

    private static Task<HttpRequestMessage?> AuthRequestAsync(HttpMethod method, string url)
        => _auth?.CreateAuthorizedRequestAsync(method, url) ?? Task.FromResult<HttpRequestMessage?>(null);

    // ── Fetch ────────────────────────────────────────────────────
    public static async Task LoadAsync()
    {
        var url = $"{BaseUrl}/rest/v1/workshop_builds?order=created_at.desc&select=*";
        var json = await _http.GetStringAsync(url);
        _builds = ParseBuilds(json);
    }

    internal static List<WorkshopBuild> ParseBuilds(string json) =>
        (JsonSerializer.Deserialize<List<WorkshopBuildDto>>(json, _json) ?? new()).Select(MapFromDto).ToList();

    /// <summary>Charge les ♥ du compte connecté. Ne lève jamais : une table
    /// injoignable passe <see cref="LikesUnavailable"/> à vrai.</summary>
    public static async Task LoadLikedAsync()
    {
        var liked = new HashSet<Guid>();
        try
        {
            var uid = CurrentUserId;
            var request = uid == null ? null : await AuthRequestAsync(HttpMethod.Get,
                $"{BaseUrl}/rest/v1/workshop_likes?select=build_id&user_id=eq.{uid}");
            if (request != null)
            {
                var response = await _authHttp.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    LikesUnavailable = true;
                    return;
                }
                var rows = JsonSerializer.Deserialize<List<LikeDto>>(
                    await response.Content.ReadAsStringAsync(), _json) ?? new();
                liked = rows.Select(r => r.BuildId).ToHashSet();
            }
            LikesUnavailable = false;
        }
        catch (Exception) { LikesUnavailable = true; }
        finally { _liked = liked; }
    }

    public static bool IsLiked(Guid buildId) => _liked.Contains(buildId);

    /// <summary>Pose ou retire le ♥ du compte connecté. Renvoie le nouvel état,
    /// ou null avec la raison du refus.</summary>
    public static async Task<(bool? liked, WorkshopLikes.ErrorKind error)> ToggleLikeAsync(Guid buildId)
    {
        var build = _builds.FirstOrDefault(b => b.Id == buildId);
        switch (WorkshopLikes.Resolve(CurrentUserId, build?.CreatorId))
        {
            case WorkshopLikes.Availability.SignedOut: return (null, WorkshopLikes.ErrorKind.SignedOut);
            case WorkshopLikes.Availability.Own: return (null, WorkshopLikes.ErrorKind.Own);
        }

        bool like = !_liked.Contains(buildId);
        try
        {
            var request = like
                ? await AuthRequestAsync(HttpMethod.Post, $"{BaseUrl}/rest/v1/workshop_likes")
                : await AuthRequestAsync(HttpMethod.Delete,
                    $"{BaseUrl}/rest/v1/workshop_likes?build_id=eq.{buildId}&user_id=eq.{CurrentUserId}");
            if (request == null) return (null, WorkshopLikes.ErrorKind.SignedOut);

            if (like)
                request.Content = new StringContent(
                    JsonSerializer.Serialize(new { build_id = buildId, user_id = CurrentUserId }, _json),
                    Encoding.UTF8, "application/json");
            request.Headers.Add("Prefer", "return=minimal");

            var response = await _authHttp.SendAsync(request);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                LikesUnavailable = true;
                return (null, WorkshopLikes.ErrorKind.Unavailable);
            }
            if (!response.IsSuccessStatusCode) return (null, WorkshopLikes.ErrorKind.Failed);
        }
        catch (HttpRequestException)
        {
            LikesUnavailable = true;
            return (null, WorkshopLikes.ErrorKind.Unavailable);
        }
        catch (Exception) { return (null, WorkshopLikes.ErrorKind.Failed); }

        if (like) _liked.Add(buildId); else _liked.Remove(buildId);
        if (build != null) build.Likes = Math.Max(0, build.Likes + (like ? 1 : -1));
        return (like, default); // la raison n'est lue qu'en cas d'échec
    }

    private static async Task IncrementSavesAsync(Guid buildId)
    {
        try
        {
            var body = System.Text.Json.JsonSerializer.Serialize(new { build_id = buildId });
            var content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
            await _http.PostAsync(
                $"{BaseUrl}/rest/v1/rpc/increment_saves", content);
        }
        catch (Exception) { }
    }

    // ── Telecharger ──────────────────────────────────────────────
    public static void SaveLocally(WorkshopBuild build)
    {
        ItemBuildService.Add(new ItemBuild
        {
            Name = build.Titre,
            Champion = build.Champion,
            Creator = build.CreatorName,
            IsFromWorkshop = true,
            IsActive = false,
            CreatedAt = DateTime.Now,
            Blocks = build.Items.Select(b => new BuildBlock
            {
                Title = b.Title,
                Items = b.Items.Select(i => new BuildItem
                {
                    Id = i.Id, Name = i.Name, IconUrl = i.IconUrl, Gold = i.Gold, Count = i.Count,
                    Tags = i.Tags.ToList(),
                }).ToList(),
            }).ToList(),
        });
        _ = IncrementSavesAsync(build.Id);
    }

    // Indique si un build du workshop a déjà été téléchargé localement
    // (même titre, créateur et champion).
    public static bool IsAlreadySaved(WorkshopBuild build) =>
        ItemBuildService.Builds.Any(b => b.IsFromWorkshop
            && b.Name == build.Titre
            && b.Creator == build.CreatorName
            && b.Champion == build.Champion);

    // ── Publier ──────────────────────────────────────────────────
    public static async Task<(bool success, string error)> PublishAsync(
        string titre, string description, string creatorName,
        string champion, string role, string patch,
        List<BuildBlock> items, RuneConfig runes, Guid? sourceBuildId)
    {
        try
        {
            var request = await AuthRequestAsync(HttpMethod.Post,
                $"{BaseUrl}/rest/v1/workshop_builds");
            if (request == null)
                return (false, Loc.I.T.Strategy.Workshop.Errors.NotSignedInPublish);

            var body = new
            {
                titre,
                description,
                creator_name = creatorName,
                creator_id = CurrentUserId,
                champion,
                // Les clés de rôle stockées sont celles du filtre du Workshop (TOP, MID…).
                role = role.ToUpperInvariant(),
                patch,
                items = System.Text.Json.JsonSerializer.SerializeToElement(items, _json),
                runes = System.Text.Json.JsonSerializer.SerializeToElement(runes, _json),
                source_build_id = sourceBuildId,
            };

            request.Content = new StringContent(
                System.Text.Json.JsonSerializer.Serialize(body, _json), Encoding.UTF8, "application/json");
            request.Headers.Add("Prefer", "return=minimal");

            var response = await _authHttp.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                return (false, await response.Content.ReadAsStringAsync());
            }

            return (true, "");
        }
        catch (Exception ex) { return (false, ex.Message); }
    }

    // ── Dépublier ────────────────────────────────────────────────
    /// <summary>Supprime une publication du compte connecté. Le serveur ne
    /// supprime que les lignes du propriétaire : aucune ligne rendue = refus.</summary>
    public static async Task<(bool ok, string err)> UnpublishAsync(Guid workshopId)
    {
        try
        {
            var request = await AuthRequestAsync(HttpMethod.Delete,
                $"{BaseUrl}/rest/v1/workshop_builds?id=eq.{workshopId}");
            if (request == null)
                return (false, Loc.I.T.Strategy.Workshop.Errors.NotSignedInUnpublish);
            request.Headers.Add("Prefer", "return=representation");

            var response = await _authHttp.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode) return (false, text);

            using var doc = JsonDocument.Parse(text);
            if (doc.RootElement.ValueKind != JsonValueKind.Array || doc.RootElement.GetArrayLength() == 0)
                return (false, Loc.I.T.Strategy.Workshop.Errors.DeleteRefused);

            _builds.RemoveAll(b => b.Id == workshopId);
            return (true, "");
        }
        catch (Exception ex) { return (false, ex.Message); }
    }

    /// <summary>Builds locaux déjà publiés par le compte connecté :
    /// id du build local → id de la publication. Vide hors connexion ou en erreur.</summary>
    public static async Task<Dictionary<Guid, Guid>> GetPublishedMapAsync(IEnumerable<Guid> localBuildIds)
    {
        var map = new Dictionary<Guid, Guid>();
        var ids = localBuildIds.ToList();
        if (ids.Count == 0 || CurrentUserId == null) return map;
        try
        {
            var request = await AuthRequestAsync(HttpMethod.Get,
                $"{BaseUrl}/rest/v1/workshop_builds?select=id,source_build_id&creator_id=eq.{CurrentUserId}" +
                $"&source_build_id=in.({string.Join(",", ids)})");
            if (request == null) return map;

            var response = await _authHttp.SendAsync(request);
            if (!response.IsSuccessStatusCode) return map;

            var rows = JsonSerializer.Deserialize<List<WorkshopBuildDto>>(
                await response.Content.ReadAsStringAsync(), _json) ?? new();
            foreach (var row in rows)
                if (row.SourceBuildId is Guid local) map[local] = row.Id;
        }
        catch (Exception) { }
        return map;
    }

    // ── Mapping ──────────────────────────────────────────────────

    private static WorkshopBuild MapFromDto(WorkshopBuildDto dto)
    {
        var items = new List<BuildBlock>();
        var runes = new RuneConfig();

        try
        {
            if (dto.Items.ValueKind == System.Text.Json.JsonValueKind.Array)
                items = System.Text.Json.JsonSerializer.Deserialize<List<BuildBlock>>(
                    dto.Items.GetRawText(), _json) ?? new();
        } catch { }

        try
        {
            if (dto.Runes.ValueKind == System.Text.Json.JsonValueKind.Object)
                runes = System.Text.Json.JsonSerializer.Deserialize<RuneConfig>(
                    dto.Runes.GetRawText(), _json) ?? new();
        } catch { }

        return new WorkshopBuild
        {
            Id = dto.Id,
            Titre = dto.Titre ?? "",
            Description = dto.Description ?? "",
            CreatorName = dto.CreatorName ?? "",
            CreatorId = dto.CreatorId,
            Champion = dto.Champion ?? "",
            Role = dto.Role ?? "",
            Patch = dto.Patch ?? "",
            Items = items,
            Runes = runes,
            Likes = dto.Likes,
            Saves = dto.Saves,
            CreatedAt = dto.CreatedAt,
        };
    }

    // ── DTOs ─────────────────────────────────────────────────────

    private class WorkshopBuildDto
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }
        [JsonPropertyName("titre")]
        public string? Titre { get; set; }
        [JsonPropertyName("description")]
        public string? Description { get; set; }
        [JsonPropertyName("creator_name")]
        public string? CreatorName { get; set; }
        [JsonPropertyName("creator_id")]
        public string? CreatorId { get; set; }
        [JsonPropertyName("champion")]
        public string? Champion { get; set; }
        [JsonPropertyName("role")]
        public string? Role { get; set; }
        [JsonPropertyName("patch")]
        public string? Patch { get; set; }
        [JsonPropertyName("items")]
        public JsonElement Items { get; set; }
        [JsonPropertyName("runes")]
        public JsonElement Runes { get; set; }
        [JsonPropertyName("likes")]
        public int Likes { get; set; }
        [JsonPropertyName("saves")]
        public int Saves { get; set; }
        [JsonPropertyName("source_build_id")]
        public Guid? SourceBuildId { get; set; }
        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }
    }

    private class LikeDto
    {
        [JsonPropertyName("build_id")]
        public Guid BuildId { get; set; }
    }
}
