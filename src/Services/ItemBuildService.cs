using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

public static class ItemBuildService
{
    private static readonly string _filePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Logiciel-Assistant-LOL", "itembuilds.json");

    private static List<ItemBuild> _builds = new();

    public static List<ItemBuild> Builds => _builds;

    public static List<ItemBuild> ActiveBuilds => _builds.Where(b => b.IsActive).ToList();

    public static ItemBuildSyncService? SyncService { get; set; }

    public static List<ItemBuild> GetActiveBuildsForChampion(string champion)
    {
        string key   = LiveGameService.ChampionKey(champion);
        if (key.Length == 0) return new List<ItemBuild>();
        return _builds.Where(b => b.IsActive && LiveGameService.ChampionKey(b.Champion) == key)
                      .OrderBy(b => b.Priority)
                      .ThenBy(b => b.CreatedAt)
                      .ThenBy(b => b.Id)
                      .ToList();
    }

    public static ItemBuild? GetTopBuildForChampion(string champion)
        => GetActiveBuildsForChampion(champion).FirstOrDefault();

    // ── Priority ordering ─────────────────────────────────────
    // Priority is per champion: two builds for the same champion can never
    // share a rank, and moving one up simply swaps ranks with its neighbor.

    /// <summary>All builds for the same champion as the reference, in priority order.</summary>
    public static List<ItemBuild> GetChampionGroup(ItemBuild reference)
    {
        string key = LiveGameService.ChampionKey(reference.Champion);
        return _builds.Where(b => LiveGameService.ChampionKey(b.Champion) == key)
                      .OrderBy(b => b.Priority)
                      .ThenBy(b => b.CreatedAt)
                      .ThenBy(b => b.Id)
                      .ToList();
    }

    /// <summary>
    /// Move a build one notch within its own champion's priority ranking
    /// (delta = -1 toward #1, +1 away from it). No-op at either end.
    /// </summary>
    public static void MoveInPriority(Guid id, int delta)
    {
        var build = _builds.FirstOrDefault(b => b.Id == id);
        if (build == null || delta == 0) return;
        var group = GetChampionGroup(build);
        int from = group.IndexOf(build), to = from + delta;
        if (from < 0 || to < 0 || to >= group.Count) return;
        group.RemoveAt(from);
        group.Insert(to, build);
        ApplyPriorityOrder(group);
    }

    /// <summary>
    /// Assign ranks 0..n-1 so the list order is the priority order; only
    /// changed builds are flagged unsynced and pushed.
    /// </summary>
    public static void ApplyPriorityOrder(List<ItemBuild> orderedGroup)
    {
        var changed = new List<ItemBuild>();
        for (int i = 0; i < orderedGroup.Count; i++)
        {
            if (orderedGroup[i].Priority != i)
            {
                orderedGroup[i].Priority = i;
                orderedGroup[i].IsSynced = false;
                changed.Add(orderedGroup[i]);
            }
        }
        if (changed.Count == 0) return;
        Save();
        foreach (var b in changed) TryUpsertAsync(b);
    }

    public static void EnsureLoaded()
    {
        if (_builds.Count == 0) Load();
    }

    /// <summary>
    /// Repoint build icons whose URL contains "/cdn/img/" onto the Data Dragon
    /// icon for the given version. Returns true when anything changed.
    /// </summary>
    public static bool NormalizeIconUrls(ItemBuild build, string version)
    {
        bool changed = false;
        foreach (var item in build.Blocks.SelectMany(b => b.Items))
        {
            if (!NeedsIconRepair(item.IconUrl)) continue;
            item.IconUrl = DDragonItemService.IconUrlFor(item.Id, version);
            changed = true;
        }
        return changed;
    }

    internal static bool NeedsIconRepair(string? iconUrl) =>
        !string.IsNullOrWhiteSpace(iconUrl)
        && iconUrl.Contains("/cdn/img/", StringComparison.OrdinalIgnoreCase);

    private static void NormalizeAllIconUrls()
    {
        string version = DDragonItemService.Version;
        foreach (var build in _builds) NormalizeIconUrls(build, version);
    }

    public static void Load()
    {
        try
        {
            if (!File.Exists(_filePath)) return;
            _builds = JsonSerializer.Deserialize<List<ItemBuild>>(File.ReadAllText(_filePath)) ?? new();
            NormalizeAllIconUrls();
        }
        catch
        {
            _builds = new();
            // Keep the unreadable file aside so the next Save does not destroy it.
            try { File.Copy(_filePath, _filePath + ".bak", true); } catch { }
        }
    }

    public static void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            File.WriteAllText(_filePath, JsonSerializer.Serialize(_builds,
                new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
    }

    public static void Add(ItemBuild build)
    {
        build.IsSynced = false;
        _builds.Add(build);
        Save();
        TryUpsertAsync(build);
    }

    public static void Remove(Guid id)
    {
        _builds.RemoveAll(b => b.Id == id);
        Save();
        TryDeleteAsync(id);
    }

    public static void Update(ItemBuild build)
    {
        build.IsSynced = false;
        int idx = _builds.FindIndex(b => b.Id == build.Id);
        if (idx >= 0) _builds[idx] = build;
        else _builds.Add(build);
        Save();
        TryUpsertAsync(build);
    }

    public static void ToggleActive(Guid id)
    {
        var build = _builds.FirstOrDefault(b => b.Id == id);
        if (build != null)
        {
            build.IsActive = !build.IsActive;
            Save();
        }
    }

    // ── Sync helpers ───────────────

    private static async System.Threading.Tasks.Task TryUpsertAsync(ItemBuild build)
    {
        if (SyncService == null) return;
        if (await SyncService.UpsertAsync(build))
        {
            build.IsSynced = true;
            Save();
        }
    }

    private static async System.Threading.Tasks.Task TryDeleteAsync(Guid id)
    {
        if (SyncService == null) return;
        await SyncService.DeleteAsync(id);
    }
}
