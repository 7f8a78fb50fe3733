using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

public class ItemBuildSyncService
{
    private static readonly HttpClient _http = new();
    private static readonly JsonSerializerOptions _opts = new() { PropertyNameCaseInsensitive = true };

    // Intervalle mini entre deux synchros "champ select".
    internal static readonly TimeSpan ChampSelectSyncInterval = TimeSpan.FromMinutes(1);

    private readonly string _url;
    private readonly string _anonKey;
    private readonly SupabaseAuthService _auth;

    private const string Table = "item_builds";

    // Sync à la connexion partagé (le même patron que les runes et le jungle
    // path) : synchro + fusion bidirectionnelles, UNE fois même si plusieurs
    // déclencheurs se chevauchent.
    private Task? _syncEnVol;
    private readonly object _syncLock = new();

    // Throttle de l'anti-oubli au champ select : dernière synchro à
    // l'échelle de l'appli. MinValue = jamais synchronisé.
    private DateTime _lastSyncUtc = DateTime.MinValue;

    public ItemBuildSyncService(string supabaseUrl, string anonKey, SupabaseAuthService auth)
    {
        _url = supabaseUrl.TrimEnd('/');
        _anonKey = anonKey;
        _auth = auth;
    }

    public bool IsOnline => _auth.IsLoggedIn;

    /// <summary>Synchro à la connexion partagée : upload des locaux pas encore
    /// synchro PUIS fusion bidirectionnelle avec Supabase.</summary>
    public Task SyncOnLoginAsync()
    {
        lock (_syncLock)
        {
            var dernier = _syncEnVol;
            if (dernier is not null && !dernier.IsCompleted)
                return dernier;

            // Throttle partagé : la connexion compte pour l'anti-oubli.
            _lastSyncUtc = DateTime.UtcNow;
            _syncEnVol = RunSyncAsync();
            return _syncEnVol;
        }
    }

    private async Task RunSyncAsync()
    {
        ItemBuildService.EnsureLoaded();
        await SyncPendingAsync();   // pending d'abord : les locaux montent avant la fusion
        await LoadAndMergeAsync();  // puis fusion bidirectionnelle
    }

    /// <summary>Anti-oubli au "champ select" : resynchronise (GET
    /// bidirectionnel + push pending) si la dernière synchro date d'au moins
    /// <see cref="ChampSelectSyncInterval"/> ; no-op sinon.</summary>
    public async Task<bool> SyncOnChampSelectAsync()
    {
        if (!IsDue(_lastSyncUtc, DateTime.UtcNow, ChampSelectSyncInterval))
            return false;
        await SyncOnLoginAsync();
        return true;
    }

    internal static bool IsDue(DateTime lastUtc, DateTime nowUtc, TimeSpan minInterval)
        => nowUtc - lastUtc >= minInterval;

    // ── Fusion bidirectionnelle ───────────────────────────────────────────────
    // Même modèle que le jungle path et les runes :
    //   • id local absent du remote      → à PUSHer ;
    //   • id remote absent en local      → à IMPORTER ;
    //   • id présent des deux, local synchronisé et remote plus récent → remote gagne.
    // updated_at serveur pour tout (RemoteUpdatedAt, null = jamais push).

    internal sealed class MergePlan
    {
        public List<ItemBuild> ToPush { get; init; } = new();
        public List<ItemBuild> ToImport { get; init; } = new();
        public List<(ItemBuild Local, ItemBuild Remote)> ToUpdate { get; init; } = new();
        public bool HasWork => ToPush.Count > 0 || ToImport.Count > 0 || ToUpdate.Count > 0;
    }

    /// <summary>Calcule le plan de fusion entre la mémoire locale et les builds
    /// remote (GET). Pure : aucun réseau, aucun effet de bord.</summary>
    internal static MergePlan PlanMerge(IReadOnlyList<ItemBuild> locals, IReadOnlyList<ItemBuild> remotes)
    {
        var remoteById = remotes.ToDictionary(r => r.Id);
        var localIds = locals.Select(b => b.Id).ToHashSet();

        return new MergePlan
        {
            // absents du remote : à monter.
            ToPush = locals.Where(b => !remoteById.ContainsKey(b.Id)).ToList(),
            ToImport = remotes.Where(r => !localIds.Contains(r.Id)).ToList(),
            // synchro des deux côtés : le remote gagne s'il est plus récent.
            ToUpdate = locals
                .Where(l => l.IsSynced && remoteById.ContainsKey(l.Id))
                .Select(l => (Local: l, Remote: remoteById[l.Id]))
                .Where(p => JunglePathSyncService.IsNewer(p.Remote.RemoteUpdatedAt, p.Local.RemoteUpdatedAt))
                .ToList(),
        };
    }

    /// <summary>Écrase le contenu d'un build local par la version remote
    /// (pure, testable). L'identité locale (Id, CreatedAt, IsActive) et les
    /// métadonnées de partage (Creator, IsFromWorkshop) sont conservées ; le
    /// contenu (Name, Champion, Blocks, Runes, Priority) et le repère
    /// RemoteUpdatedAt viennent du serveur.</summary>
    internal static ItemBuild MergeRemoteInto(ItemBuild local, ItemBuild remote) => new()
    {
        Id = local.Id,
        Name = remote.Name,
        Champion = remote.Champion,
        Blocks = remote.Blocks,
        Runes = remote.Runes,
        Priority = remote.Priority,
        CreatedAt = local.CreatedAt,
        IsActive = local.IsActive,
        Creator = local.Creator,
        IsFromWorkshop = local.IsFromWorkshop,
        IsSynced = true,
        RemoteUpdatedAt = remote.RemoteUpdatedAt,
    };

    /// <summary>Charge les builds distants et fusionne bidirectionnellement avec la
    /// mémoire : pousse les builds absents du remote, importe les remotes inconnus,
    /// et tire les remotes qui ont gagné (RemoteUpdatedAt). Best-effort par ligne.</summary>
    public virtual async Task LoadAndMergeAsync()
    {
        if (!IsOnline) return;
        ItemBuildService.EnsureLoaded();

        var remoteBuilds = await FetchAllAsync();
        if (remoteBuilds == null) return; // erreur réseau : conserve le local.

        var plan = PlanMerge(ItemBuildService.Builds, remoteBuilds);
        if (!plan.HasWork) return;

        var changed = false;

        // ── Push : absents du remote ──────────────────────────
        foreach (var local in plan.ToPush)
        {
            if (await UpsertAsync(local))
            {
                local.IsSynced = true;
                changed = true;
            }
        }

        // ── Import : remotes inconnus en local ────────────────
        foreach (var remote in plan.ToImport)
        {
            remote.IsSynced = true;
            ItemBuildService.Builds.Add(remote);
            changed = true;
        }

        // ── Tirage : remotes plus récents qui gagnent ─────────
        foreach (var (local, remote) in plan.ToUpdate)
        {
            var idx = ItemBuildService.Builds.IndexOf(local);
            if (idx < 0) continue;
            ItemBuildService.Builds[idx] = MergeRemoteInto(local, remote);
            changed = true;
        }

        if (changed) ItemBuildService.Save();
    }

    /// <summary>Pousse uniquement les builds non synchronisés en mémoire (IsSynced=false),
    /// typiquement ceux créés hors-ligne. Silencieux hors ligne. Best-effort.</summary>
    public virtual async Task SyncPendingAsync()
    {
        if (!IsOnline) return;
        ItemBuildService.EnsureLoaded();

        var changed = false;
        foreach (var build in ItemBuildService.Builds.Where(b => !b.IsSynced).ToList())
        {
            if (await UpsertAsync(build))
            {
                build.IsSynced = true;
                changed = true;
            }
        }

        if (changed) ItemBuildService.Save();
    }

    /// <summary>Envoie un build au serveur (upsert via POST + Prefer header).</summary>
    public async Task<bool> UpsertAsync(ItemBuild build)
    {
        if (!IsOnline || _auth.CurrentUser?.Id == null) return false;

        try
        {
            var row  = ModelToRow(build, _auth.CurrentUser.Id);
            var json = JsonSerializer.Serialize(row);

            // Upsert REST par POST : l'id fait partie du payload, donc un
            // id déjà présent serveur est MIS À JOUR via la PK.
            var req = await RequestAsync(HttpMethod.Post, _url + "/rest/v1/item_builds");
            req.Headers.Add("Prefer", "resolution=merge-duplicates,return=representation");
            req.Content = new StringContent(json, Encoding.UTF8, "application/json");

            var resp = await _http.SendAsync(req);
            if (!resp.IsSuccessStatusCode) return false;

            // return=representation : updated_at réel → repère de fusion.
            build.RemoteUpdatedAt = JunglePathSyncService.ReadUpdatedAt(await resp.Content.ReadAsStringAsync());
            return true;
        }
        catch { return false; }
    }

    /// <summary>Supprime un build sur le serveur.</summary>
    public async Task<bool> DeleteAsync(Guid id)
    {
        if (!IsOnline) return false;
        try
        {
            var req = await RequestAsync(HttpMethod.Delete, $"{_url}/rest/v1/{Table}?id=eq.{id}");
            var resp = await _http.SendAsync(req);
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    // ── Private ───────────────────────────────────────────────

    /// <summary>GET COMPLET des builds du compte courant, du plus récent au plus
    /// ancien. Null en cas d'erreur.</summary>
    private async Task<List<ItemBuild>?> FetchAllAsync()
    {
        try
        {
            var req  = await RequestAsync(HttpMethod.Get,
                _url + "/rest/v1/item_builds?select=*&order=created_at.desc");
            var resp = await _http.SendAsync(req);
            if (!resp.IsSuccessStatusCode) return null;

            var json = await resp.Content.ReadAsStringAsync();
            var rows = JsonSerializer.Deserialize<List<SupabaseBuildRow>>(json, _opts);
            var version = DDragonItemService.Version;
            return rows?.Select(r => RowToModel(r, version)).ToList();
        }
        catch { return null; }
    }

    /// <summary>Crée une requête avec l'access token de l'UTILISATEUR connecté
    /// (et non la clé anon nue, qui ne porte aucun user_id : sur des tables aux
    /// policies user-scoped comme item_builds, le WITH CHECK attendrait alors
    /// auth.uid() = NULL et tout upsert serait rejeté).</summary>
    private async Task<HttpRequestMessage> RequestAsync(HttpMethod method, string uri)
    {
        var token = await _auth.GetValidAccessTokenAsync() ?? _auth.AccessToken;
        return new HttpRequestMessage(method, uri)
        {
            Headers = { { "apikey", _anonKey }, { "Authorization", "Bearer " + token } }
        };
    }

    private static SupabaseBuildRow ModelToRow(ItemBuild b, string userId) => new()
    {
        Id = b.Id,
        UserId = userId,
        Name = b.Name,
        Champ = !string.IsNullOrEmpty(b.Champion)
            ? new ChampDto { Name = b.Champion }
            : null,
        Blocks = b.Blocks.Select(bl => new BlockDto
        {
            Id   = bl.Id.ToString(),
            Name = bl.Title,
            Items = bl.Items.Select(i => new SlimItemDto
            {
                ItemId = i.Id.ToString(),
                Name   = i.Name,
                Image  = Path.GetFileName(i.IconUrl),
                Gold   = i.Gold,
                Count  = i.Count
            }).ToList()
        }).ToList(),
        TotalGold = b.Blocks.Sum(bl => bl.Items.Sum(i => i.Gold * i.Count)),
        CreatedAt = b.CreatedAt,
        Priority  = b.Priority,
        Runes     = b.Runes
    };

    private static ItemBuild RowToModel(SupabaseBuildRow row, string version) => new()
    {
        Id        = row.Id,
        Name      = row.Name ?? "",
        Champion  = row.Champ?.Name ?? "",
        IsSynced  = true,
        CreatedAt = row.CreatedAt,
        Priority  = row.Priority,
        Runes     = row.Runes,
        RemoteUpdatedAt = row.UpdatedAt,
        Blocks    = (row.Blocks ?? new()).Select(bl => new BuildBlock
        {
            Id    = Guid.TryParse(bl.Id, out var bid) ? bid : Guid.NewGuid(),
            Title = bl.Name ?? "Bloc",
            Items = (bl.Items ?? new()).Select(si =>
            {
                var id = int.TryParse(si.ItemId, out var n) ? n : 0;
                return new BuildItem
                {
                    Id      = id,
                    Name    = si.Name ?? "",
                    Gold    = si.Gold,
                    Count   = si.Count,
                    IconUrl = DDragonItemService.IconUrlFor(id, version)
                };
            }).ToList()
        }).ToList()
    };

    // ── Supabase row shapes ───────────────────────────────────

    private class SupabaseBuildRow
    {
        [JsonPropertyName("id")]       public Guid   Id       { get; set; }
        [JsonPropertyName("user_id")]  public string? UserId  { get; set; }
        [JsonPropertyName("name")]     public string? Name    { get; set; }
        [JsonPropertyName("champ")]    public ChampDto? Champ { get; set; }
        [JsonPropertyName("blocks")]   public List<BlockDto>? Blocks { get; set; }
        [JsonPropertyName("total_gold")] public int TotalGold  { get; set; }
        [JsonPropertyName("created_at")] public DateTime CreatedAt { get; set; }
        [JsonPropertyName("priority")] public int Priority     { get; set; }
        /// <summary>Page de runes jointe au build.</summary>
        [JsonPropertyName("runes")]    public RunePage Runes   { get; set; }
        [JsonPropertyName("updated_at"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                                       public DateTimeOffset? UpdatedAt { get; set; }
    }

    private class ChampDto
    {
        [JsonPropertyName("id")]    public string? Id    { get; set; }
        [JsonPropertyName("name")]  public string? Name  { get; set; }
        [JsonPropertyName("image")] public string? Image { get; set; }
    }

    private class BlockDto
    {
        [JsonPropertyName("id")]    public string? Id    { get; set; }
        [JsonPropertyName("name")]  public string? Name  { get; set; }
        [JsonPropertyName("items")] public List<SlimItemDto>? Items { get; set; }
    }

    private class SlimItemDto
    {
        [JsonPropertyName("itemId")] public string? ItemId { get; set; }
        [JsonPropertyName("name")]   public string? Name   { get; set; }
        [JsonPropertyName("image")]  public string? Image  { get; set; }
        [JsonPropertyName("gold")]   public int    Gold   { get; set; }
        [JsonPropertyName("count")]  public int    Count  { get; set; }
    }
}
