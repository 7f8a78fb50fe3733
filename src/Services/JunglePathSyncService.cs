using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Synchro des chemins de jungle (jungle_paths) avec le compte Supabase quand on est connecté. Tout est
/// best-effort : en cas d'échec réseau ou de réponse illisible, la bibliothèque locale n'est pas modifiée.
/// </summary>
public class JunglePathSyncService
{
    private static readonly HttpClient _sharedHttp = new();
    private const string Table = "jungle_paths";

    private readonly string _url;
    private readonly string _anonKey;
    private readonly Func<string?> _currentUserId;           // null = hors-ligne
    private readonly Func<Task<string?>> _validToken;

    public JunglePathSyncService(string supabaseUrl, string anonKey, SupabaseAuthService auth)
        : this(supabaseUrl, anonKey,
               () => auth.IsLoggedIn ? auth.CurrentUser?.Id : null,
               auth.GetValidAccessTokenAsync, null) { }

    internal JunglePathSyncService(string supabaseUrl, string anonKey,
                                   Func<string?> currentUserId, Func<Task<string?>> validToken,
                                   HttpMessageHandler? handler, Func<bool>? syncEnabled = null)
    {
        _url = supabaseUrl.TrimEnd('/');
        _anonKey = anonKey;
        _currentUserId = currentUserId;
        _validToken = validToken;
        _syncEnabled = syncEnabled ?? (() => FeatureFlagService.IsEnabled(FlagKey));
        _http = handler == null ? _sharedHttp : new HttpClient(handler);
        _lastSyncEnabled = _syncEnabled();
    }

    private readonly HttpClient _http;

    /// <summary>false = le flag « jungle_path_sync_enabled » coupe le service : aucune lecture, aucune
    /// écriture, même connecté. Relu à chaque appel.</summary>
    private readonly Func<bool> _syncEnabled;
    public const string FlagKey = "jungle_path_sync_enabled";

    public bool IsOnline => !string.IsNullOrEmpty(_currentUserId());

    public bool CanSync => IsOnline && _syncEnabled();

    // Dernier état connu du flag, pour repérer son passage de off à on.
    private bool _lastSyncEnabled;

    /// <summary>Les flags viennent d'être rafraîchis. Si la synchro vient d'être réactivée alors que
    /// l'utilisateur est déjà connecté, on la lance comme à la connexion.</summary>
    /// <returns>La synchro lancée, ou null s'il n'y a rien à faire.</returns>
    public Task? OnFlagsChanged()
    {
        bool enabled = _syncEnabled();
        bool reactivated = enabled && !_lastSyncEnabled;
        _lastSyncEnabled = enabled;
        return reactivated && IsOnline ? SyncOnLoginAsync() : null;
    }

    /// <summary>À la connexion : on pousse d'abord ce qui est en attente (mode hors-ligne), puis on rapatrie
    /// ce qui vient du compte.</summary>
    public async Task SyncOnLoginAsync()
    {
        JunglePathService.EnsureLoaded();
        await SyncPendingAsync();
        await LoadAndMergeAsync();
    }

    // ── Fusion distant → local ─────────────────────────────────────────────

    /// <summary>
    /// Répartit les chemins : à pousser (absents du compte et pas encore confirmés), à importer (absents
    /// en local), à supprimer localement (déjà synchronisés mais absents du compte) et à mettre à jour
    /// (version distante plus récente). Les chemins rattachés à un autre compte sont ignorés.
    /// </summary>
    internal static MergePlan PlanMerge(IReadOnlyList<JunglePath> locals, IReadOnlyList<JunglePath> remotes, string userId)
    {
        var byId = remotes.ToDictionary(r => r.Id);
        var localIds = locals.Select(l => l.Id).ToHashSet();
        var push = new List<JunglePath>();
        var toDelete = new List<JunglePath>();
        var ambiguous = new List<(JunglePath Local, JunglePath Remote)>();

        foreach (var l in locals)
        {
            if (l.SyncedUserId != null && l.SyncedUserId != userId) continue;     // chemin d'un autre compte
            if (byId.TryGetValue(l.Id, out var r))
            {
                if (l.IsSynced && l.SyncedUserId == userId && IsNewer(r.RemoteUpdatedAt, l.RemoteUpdatedAt))
                    ambiguous.Add((l, r));
            }
            else if (l.SyncedUserId == userId && l.IsSynced)
                toDelete.Add(l);                              // supprimé ailleurs pendant que j'étais absent
            else
                push.Add(l);
        }

        return new MergePlan
        {
            ToPush = push,
            ToImport = remotes.Where(r => !localIds.Contains(r.Id)).ToList(),
            ToDeleteLocally = toDelete,
            ToUpdate = ambiguous,
        };
    }

    /// <summary>Version distante plus récente que la dernière connue ? Sans date distante : non ;
    /// sans date locale connue : oui.</summary>
    internal static bool IsNewer(DateTimeOffset? remote, DateTimeOffset? lastSeen)
        => remote is { } r && (lastSeen is not { } s || r > s);

    /// <summary>Même contenu du chemin côté local et distant ?</summary>
    internal static bool SameContent(JunglePath a, JunglePath b)
        => a.Name == b.Name && a.Champion == b.Champion && a.Side == b.Side
           && a.Creator == b.Creator && a.IsFromWorkshop == b.IsFromWorkshop
           && JsonSerializer.Serialize(a.Elements) == JsonSerializer.Serialize(b.Elements)
           && JsonSerializer.Serialize(a.Strokes) == JsonSerializer.Serialize(b.Strokes);

    /// <summary>Contenu du compte, mais date de création, état actif et compte rattaché restent ceux du local.</summary>
    internal static JunglePath MergeRemoteInto(JunglePath local, JunglePath remote) => new()
    {
        Id = local.Id,
        Name = remote.Name, Champion = remote.Champion, Side = remote.Side,
        Creator = remote.Creator, IsFromWorkshop = remote.IsFromWorkshop,
        Elements = remote.Elements, Strokes = remote.Strokes,
        CreatedAt = local.CreatedAt, IsActive = local.IsActive,
        SyncedUserId = local.SyncedUserId, IsSynced = true, RemoteUpdatedAt = remote.RemoteUpdatedAt,
    };

    /// <summary>Chemin jamais rattaché à un compte, ou rattaché au compte courant.</summary>
    internal static bool BelongsTo(JunglePath path, string userId)
        => path.SyncedUserId == null || path.SyncedUserId == userId;

    /// <summary>Rapatrie les chemins du compte courant (champ <c>user_id</c>) et les fusionne en local.</summary>
    public virtual async Task LoadAndMergeAsync()
    {
        var userId = _currentUserId();
        if (string.IsNullOrEmpty(userId) || !_syncEnabled()) return;

        JunglePathService.EnsureLoaded();
        // null = erreur réseau/HTTP/parse : on ne touche à rien
        var remotes = await FetchAllAsync(userId);
        // La synchro a pu être coupée pendant la requête : on ne fusionne rien.
        if (remotes is null || !_syncEnabled()) return;

        var plan = PlanMerge(JunglePathService.Paths, remotes, userId);
        if (!plan.HasWork) return;

        // le compte peut changer pendant nos awaits : on s'arrête après les envois
        bool changed = false;
        foreach (var p in plan.ToPush)
            if (await PushAsync(p)) changed = true;
        if (_currentUserId() != userId)
        {
            if (changed) JunglePathService.Save();
            return;
        }

        foreach (var remote in plan.ToImport)
        {
            JunglePathService.Paths.Add(remote);
            changed = true;
        }

        var ambiguous = new List<(JunglePath Local, JunglePath Remote)>();
        foreach (var (local, remote) in plan.ToUpdate)
        {
            if (SameContent(local, remote))
            {
                // contenu identique : on prend seulement la date distante
                local.RemoteUpdatedAt = remote.RemoteUpdatedAt;
                changed = true;
            }
            else ambiguous.Add((local, remote));
        }
        if (ambiguous.Count > 0 && JunglePathService.BackupOverwrittenPaths(
                ambiguous.Select(t => t.Local).ToList(),
                "remplacé par une version plus récente de la base", userId))
        {
            // sauvegarde faite : la version distante remplace la version locale
            foreach (var (local, remote) in ambiguous)
            {
                var i = JunglePathService.Paths.FindIndex(p => p.Id == local.Id);
                if (i >= 0) JunglePathService.Paths[i] = MergeRemoteInto(local, remote);
            }
            JunglePathService.NormalizeActiveFlags();
            changed = true;
        }

        // suppression locale seulement si la sauvegarde des chemins concernés a réussi
        if (plan.ToDeleteLocally.Count > 0
            && JunglePathService.BackupDeletedPaths(
                    plan.ToDeleteLocally, "absent du distant (supprimé ailleurs)", userId))
        {
            var ids = plan.ToDeleteLocally.Select(p => p.Id).ToHashSet();
            JunglePathService.Paths.RemoveAll(p => ids.Contains(p.Id));
            changed = true;
        }

        if (changed) { JunglePathService.Save(); JunglePathService.RaisePathsChanged(); }
    }

    /// <summary>Récapitulatif de la fusion : les actions à appliquer, par liste.</summary>
    internal sealed class MergePlan
    {
        public List<JunglePath> ToPush { get; init; } = new();
        public List<JunglePath> ToImport { get; init; } = new();
        public List<JunglePath> ToDeleteLocally { get; init; } = new();
        public List<(JunglePath Local, JunglePath Remote)> ToUpdate { get; init; } = new();
        public bool HasWork => ToPush.Count > 0 || ToImport.Count > 0
                               || ToDeleteLocally.Count > 0 || ToUpdate.Count > 0;
    }

    /// <summary>Pousse les chemins pas encore confirmés côté Supabase (<see cref="JunglePath.IsSynced"/>) qui
    /// appartiennent au compte courant : créés hors-ligne, après une panne, ou modifiés connecté.</summary>
    public virtual async Task SyncPendingAsync()
    {
        var userId = _currentUserId();
        if (string.IsNullOrEmpty(userId) || !_syncEnabled()) return;

        JunglePathService.EnsureLoaded();
        bool changed = false;
        foreach (var p in JunglePathService.Paths.Where(p => !p.IsSynced && BelongsTo(p, userId)).ToList())
            if (await PushAsync(p)) changed = true;
        if (changed) JunglePathService.Save();
    }

    /// <summary>Envoie un chemin (upsert sur son id) et le marque synchronisé en cas de succès.</summary>
    public async Task<bool> PushAsync(JunglePath path)
    {
        var userId = _currentUserId();
        if (string.IsNullOrEmpty(userId) || !_syncEnabled() || !BelongsTo(path, userId)) return false;
        try
        {
            using var req = await RequestAsync(HttpMethod.Post, _url + "/rest/v1/" + Table);
            if (req == null) return false;
            req.Headers.Add("Prefer", "resolution=merge-duplicates,return=representation");
            req.Content = new StringContent(
                JsonSerializer.Serialize(ModelToRow(path, userId)), Encoding.UTF8, "application/json");
            using var resp = await _http.SendAsync(req);
            if (!resp.IsSuccessStatusCode) return false;

            // La réponse porte la ligne stockée : on en reprend la date de mise à jour.
            path.IsSynced = true;
            path.SyncedUserId = userId;
            path.RemoteUpdatedAt = ReadUpdatedAt(await resp.Content.ReadAsStringAsync());
            return true;
        }
        catch { return false; }
    }

    /// <summary>Date de mise à jour portée par une ligne JSON (<c>updated_at</c>) — <c>null</c> si absente
    /// ou non lisible.</summary>
    internal static DateTimeOffset? ReadUpdatedAt(string body)
    {
        try
        {
            using var doc = JsonDocument.Parse(body);
            var first = doc.RootElement.ValueKind == JsonValueKind.Array
                        && doc.RootElement.GetArrayLength() > 0
                ? doc.RootElement[0] : doc.RootElement;
            return first.ValueKind == JsonValueKind.Object
                   && first.TryGetProperty("updated_at", out var u) && u.TryGetDateTimeOffset(out var t)
                ? t : null;
        }
        catch { return null; }
    }

    /// <summary>Supprime un chemin du compte courant.</summary>
    public async Task<bool> DeleteRemoteAsync(JunglePath path)
    {
        var userId = _currentUserId();
        if (string.IsNullOrEmpty(userId) || !_syncEnabled() || path.SyncedUserId != userId) return false;
        try
        {
            using var req = await RequestAsync(HttpMethod.Delete, $"{_url}/rest/v1/{Table}?id=eq.{path.Id}");
            if (req == null) return false;
            return (await _http.SendAsync(req)).IsSuccessStatusCode;
        }
        catch { return false; }
    }

    /// <summary>null = pas de certitude (synchro coupée, requête ratée ou compte changé) : la fusion ne fait rien.</summary>
    internal async Task<List<JunglePath>?> FetchAllAsync(string userId)
    {
        if (!_syncEnabled()) return null;
        try
        {
            using var req = await RequestAsync(HttpMethod.Get,
                $"{_url}/rest/v1/{Table}?select=*&user_id=eq.{Uri.EscapeDataString(userId)}&order=created_at.desc");
            if (req == null) return null;
            var resp = await _http.SendAsync(req);
            if (resp.StatusCode != HttpStatusCode.OK) return null;
            var json = await resp.Content.ReadAsStringAsync();
            // Si le compte a changé pendant la lecture, la réponse ne le concerne plus.
            if (_currentUserId() != userId) return null;
            return ParseRows(json, userId, out _);
        }
        catch { return null; }
    }

    /// <summary>null = JSON illisible ou pas un tableau. Les lignes invalides sont ignorées et comptées
    /// dans <paramref name="skipped"/>.</summary>
    internal static List<JunglePath>? ParseRows(string json, string userId, out int skipped)
    {
        skipped = 0;
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Array) return null;
            var list = new List<JunglePath>();
            foreach (var el in doc.RootElement.EnumerateArray())
                if (TryRowToModel(el, userId, out var why) is { } path) list.Add(path);
                else { skipped++; Logger.Log("Réseau", $"Chemin distant ignoré ({why}).", consoleToo: false); }
            return list;
        }
        catch { return null; }
    }

    /// <summary>Ligne Supabase → <see cref="JunglePath"/>, null si invalide (<paramref name="why"/> dit pourquoi).</summary>
    internal static JunglePath? TryRowToModel(JsonElement el, string userId, out string why)
    {
        why = "";
        try
        {
            var r = JsonSerializer.Deserialize<Row>(el);
            if (r == null || r.Id == Guid.Empty) { why = "id absent"; return null; }
            // empêche un compte d'adopter les lignes d'un autre
            if (r.UserId != userId) { why = r.Id + " : autre compte"; return null; }
            if (string.IsNullOrWhiteSpace(r.Name)) { why = r.Id + " : nom vide"; return null; }
            if (r.Side != "Blue" && r.Side != "Red") { why = r.Id + " : side « " + r.Side + " »"; return null; }

            var elements = r.Elements.ValueKind == JsonValueKind.Array
                ? JsonSerializer.Deserialize<List<PathElement>>(r.Elements) ?? new() : new List<PathElement>();
            var strokes = r.Strokes.ValueKind == JsonValueKind.Array
                ? JsonSerializer.Deserialize<List<PathStroke>>(r.Strokes) ?? new() : new List<PathStroke>();
            if (elements.Any(e => e == null) || strokes.Any(s => s == null || s.Points == null || s.Color == null))
            { why = r.Id + " : élément ou tracé nul"; return null; }

            // éléments de type inconnu retirés
            elements.RemoveAll(e => !Enum.IsDefined(e.Type));
            return new JunglePath
            {
                Id = r.Id,
                Name = r.Name,
                Champion = r.Champion ?? "",
                Side = r.Side,
                Creator = r.Creator ?? "",
                IsFromWorkshop = r.IsFromWorkshop,
                Elements = elements,
                Strokes = strokes,
                CreatedAt = r.CreatedAt?.LocalDateTime ?? DateTime.Now,
                IsActive = false,          // le chemin actif reste propre à l'appareil
                IsSynced = true,
                SyncedUserId = userId,
                RemoteUpdatedAt = r.UpdatedAt,
            };
        }
        catch (Exception e) { why = "illisible (" + e.GetType().Name + ")"; return null; }
    }

    // ── HTTP ───────────────────────────────────────────────────────────────

    private async Task<HttpRequestMessage?> RequestAsync(HttpMethod method, string uri)
    {
        var token = await _validToken();
        if (!IsJwtUsable(token, DateTimeOffset.UtcNow)) return null;   // token manquant / expiré
        var req = new HttpRequestMessage(method, uri);
        req.Headers.Add("apikey", _anonKey);
        req.Headers.Add("Authorization", "Bearer " + token);
        return req;
    }

    /// <summary>JWT non expiré ("exp" dans le payload). <b>Pas</b> de marge de sécurité : un token expiré
    /// ou illisible fait simplement abandonner la requête.</summary>
    internal static bool IsJwtUsable(string? token, DateTimeOffset now)
    {
        if (string.IsNullOrEmpty(token)) return false;
        var parts = token.Split('.');
        if (parts.Length != 3) return false;
        try
        {
            var b64 = parts[1].Replace('-', '+').Replace('_', '/');
            b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
            using var claims = JsonDocument.Parse(Convert.FromBase64String(b64));
            return claims.RootElement.TryGetProperty("exp", out var exp)
                && exp.TryGetInt64(out var unix)
                && DateTimeOffset.FromUnixTimeSeconds(unix) > now;
        }
        catch { return false; }
    }

    /// <summary>Chemin → ligne Supabase (éléments et tracés envoyés tels quels en jsonb). Chaînes tronquées
    /// aux longueurs maximales des colonnes.</summary>
    internal static Dictionary<string, object?> ModelToRow(JunglePath p, string userId)
    {
        var row = new Dictionary<string, object?>
        {
            ["id"] = p.Id,
            ["user_id"] = userId,
            ["name"] = Truncate(string.IsNullOrWhiteSpace(p.Name) ? "?" : p.Name, 100),
            ["champion"] = Truncate(p.Champion ?? "", 50),
            ["side"] = p.Side == "Red" ? "Red" : "Blue",
            ["elements"] = p.Elements,
            ["strokes"] = p.Strokes,
            ["creator"] = Truncate(p.Creator ?? "", 100),
            ["is_from_workshop"] = p.IsFromWorkshop,
        };
        // date de création d'origine ; une date non renseignée (avant 2000) laisse Supabase mettre la sienne
        if (p.CreatedAt.Year >= 2000) row["created_at"] = new DateTimeOffset(p.CreatedAt);
        return row;
    }

    private static string Truncate(string s, int max) => s.Length > max ? s.Substring(0, max) : s;

    /// <summary>Ligne telle que renvoyée par PostgREST : id, user_id, name, champion, side, elements, strokes,
    /// creator, is_from_workshop, created_at/updated_at (timestamptz).</summary>
    private sealed class Row
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
        [JsonPropertyName("user_id")] public string? UserId { get; set; }
        [JsonPropertyName("name")] public string? Name { get; set; }
        [JsonPropertyName("champion")] public string? Champion { get; set; }
        [JsonPropertyName("side")] public string? Side { get; set; }
        [JsonPropertyName("elements")] public JsonElement Elements { get; set; }
        [JsonPropertyName("strokes")] public JsonElement Strokes { get; set; }
        [JsonPropertyName("creator")] public string? Creator { get; set; }
        [JsonPropertyName("is_from_workshop")] public bool IsFromWorkshop { get; set; }
        [JsonPropertyName("created_at")] public DateTimeOffset? CreatedAt { get; set; }
        [JsonPropertyName("updated_at")] public DateTimeOffset? UpdatedAt { get; set; }
    }
}
