/*
 * Keeps the user's jungle paths in one in-memory list that is loaded from, and saved whole to, a
 * JSON file under the application-data folder or a test override. Load repairs data as it reads
 * it: it keeps at most one active path per champion and rescales pixel-based strokes into the 0–1
 * range. Add, Update and Remove save locally first, then start a fire-and-forget push or remote
 * delete through SyncService when one is set. A successful push triggers another Save. Backups of
 * deleted or overwritten paths go to separate JSON files, with one tab-separated log line per
 * path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

public static class JunglePathService
{
    /// <summary>
    /// Evaluated on every access, so setting StoreDirOverride redirects the store file, the backups
    /// and the log at once.
    /// </summary>
    private static string StoreDir =>
        StoreDirOverride ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Logiciel-Assistant-LOL");

    private static string _filePath => Path.Combine(StoreDir, "junglepaths.json");
    /// <summary>
    /// Paths hands out this list itself, not a copy, and Load replaces the instance. A reference
    /// taken before a reload therefore no longer reflects the store.
    /// </summary>
    private static List<JunglePath> _paths = new();

    /// <summary>Override the storage folder — used by tests for isolation.</summary>
    internal static string? StoreDirOverride { get; set; }

    internal static string DeletedBackupPath => Path.Combine(StoreDir, "junglepaths.deleted.backup.json");
    internal static string OverwrittenBackupPath => Path.Combine(StoreDir, "junglepaths.overwritten.backup.json");
    internal static string SyncLogPath => Path.Combine(StoreDir, "junglepaths.sync.log");

    public static List<JunglePath> Paths => _paths;

    public static JunglePathSyncService? SyncService { get; set; }
    public static event Action? PathsChanged;

    internal static void RaisePathsChanged() => PathsChanged?.Invoke();

    private static string ChampionKey(string champion) => LiveGameService.ChampionKey(champion);

    /// <summary>
    /// Both sides go through ChampionKey, so names that differ only in case or punctuation match. A
    /// name that reduces to an empty key returns null.
    /// </summary>
    public static JunglePath? GetActivePathForChampion(string champion)
    {
        string key = ChampionKey(champion);
        if (key.Length == 0) return null;
        return _paths.FirstOrDefault(p => p.IsActive && ChampionKey(p.Champion) == key);
    }

    /// <summary>
    /// Camps with a negative Order sort after every ordered camp. For example, orders 2, -1, 0 come
    /// out as 0, 2, -1.
    /// </summary>
    public static List<PathElement> MinimapCamps(JunglePath? path)
        => path == null
            ? new List<PathElement>()
            : path.Elements
                .Where(e => e.Type == PathElementType.Camp)
                .OrderBy(e => e.Order < 0 ? 1 : 0)
                .ThenBy(e => e.Order)
                .ToList();

    public const string MapVersion = "16.20.1";
    public const string MapImageUrl =
        "https://ddragon.leagueoflegends.com/cdn/16.20.1/img/map/map11.png";
    public const string MapCacheFileName = "map11_16.20.1.png";

    /// <summary>
    /// Legacy builds stored absolute pixels inside a 320 × 320 canvas. Relative points
    /// are always 0 → 1. Converting those legacy paints on read keeps them in place
    /// after the map is scaled.
    /// </summary>
    internal const double ReferenceCanvasSize = 320d;

    /// <summary>
    /// Relative points never exceed 1, and this margin above 1 leaves them untouched. Only a
    /// largest coordinate above 2 counts as pixel data.
    /// </summary>
    internal const double LegacyStrokeThreshold = 2d;

    /// <summary>
    /// Takes the largest X or Y over all strokes and divides by max(that, 320). For example, (160,
    /// 80) on the 320 canvas becomes (0.5, 0.25); if the largest value is 400, everything is
    /// divided by 400. The result is clamped to 0–1. Load does not save afterwards, so the
    /// conversion repeats on each load until the next Save writes the converted points.
    /// </summary>
    public static bool NormalizeLegacyStrokes(JunglePath path)
    {
        double maxAxis = 0d;
        foreach (PathStroke stroke in path.Strokes)
        {
            foreach (Point point in stroke.Points)
            {
                if (point.X > maxAxis) maxAxis = point.X;
                if (point.Y > maxAxis) maxAxis = point.Y;
            }
        }

        if (maxAxis <= LegacyStrokeThreshold) return false;

        double scale = Math.Max(maxAxis, ReferenceCanvasSize);
        foreach (PathStroke stroke in path.Strokes)
        {
            for (int i = 0; i < stroke.Points.Count; i++)
                stroke.Points[i] = new(
                    Math.Clamp(stroke.Points[i].X / scale, 0d, 1d),
                    Math.Clamp(stroke.Points[i].Y / scale, 0d, 1d));
        }
        return true;
    }

    private static void NormalizeAllLegacyStrokes()
    {
        foreach (JunglePath path in _paths)
            NormalizeLegacyStrokes(path);
    }

    /// <summary>
    /// An empty list triggers a reload, so a missing file or a store with every path removed is
    /// re-read on each call.
    /// </summary>
    public static void EnsureLoaded()
    {
        if (_paths.Count == 0) Load();
    }

    public static void Load()
    {
        try
        {
            if (!File.Exists(_filePath))
                return;

            // A file holding JSON null yields an empty list rather than a null one.
            _paths = JsonSerializer.Deserialize<List<JunglePath>>(File.ReadAllText(_filePath)) ?? new();
            NormalizeActiveFlags();
            NormalizeAllLegacyStrokes();
        }
        catch
        {
            // Never destroy an unreadable file just because one load attempt failed.
            // The user's next explicit save can recreate the active file.
            PreserveUnreadableFile();
            // The unreadable file stays on disk while the list is emptied. The next Save
            // overwrites it, so the timestamped copy is what keeps the old content.
            _paths = new();
        }
    }

    private static void PreserveUnreadableFile()
    {
        try
        {
            if (!File.Exists(_filePath)) return;
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            var backup = Path.Combine(StoreDir, $"junglepaths.unreadable.{stamp}.json");
            // The copy does not overwrite, and the stamp has one-second resolution. A second
            // failed load in the same second throws here, that error is swallowed, and only the
            // first copy is kept.
            File.Copy(_filePath, backup);
        }
        catch
        {
            // Preservation is best-effort. The corrupt source is deliberately left untouched.
        }
    }

    internal static void NormalizeActiveFlags()
    {
        var activeChampions = new HashSet<string>();
        // In list order, the first active path per champion key wins. HashSet.Add returns false
        // for a repeated key, which clears IsActive on the later duplicates.
        foreach (JunglePath p in _paths)
            if (p.IsActive && !activeChampions.Add(ChampionKey(p.Champion)))
                p.IsActive = false;
    }

    /// <summary>
    /// Write errors are swallowed, so callers cannot tell whether the file was updated.
    /// </summary>
    public static void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            File.WriteAllText(_filePath,
                JsonSerializer.Serialize(_paths, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
    }

    /// <summary>
    /// Sync state is reset so the path counts as unsynced. The local Save runs before the push, so
    /// the path is kept on disk even if the sync fails or is slow.
    /// </summary>
    public static void Add(JunglePath path)
    {
        path.IsSynced = false;
        path.SyncedUserId = null;
        _paths.Add(path);
        Save();
        _ = TryUpsertAsync(path);
    }

    /// <summary>
    /// The path is captured before removal so the remote delete still has its data. An unknown id
    /// just re-saves the unchanged list.
    /// </summary>
    public static void Remove(Guid id)
    {
        var doomed = _paths.FirstOrDefault(p => p.Id == id);
        _paths.RemoveAll(p => p.Id == id);
        Save();
        if (doomed != null) _ = TryDeleteAsync(doomed);
    }

    public static void Update(JunglePath path)
    {
        path.IsSynced = false;
        int i = _paths.FindIndex(p => p.Id == path.Id);
        // An id that is not in the list is appended, so Update also serves as an insert.
        if (i >= 0) _paths[i] = path; else _paths.Add(path);
        Save();
        _ = TryUpsertAsync(path);
    }

    private static async Task TryUpsertAsync(JunglePath path)
    {
        if (SyncService == null) return;
        if (await SyncService.PushAsync(path)) Save();
    }

    private static async Task TryDeleteAsync(JunglePath path)
    {
        if (SyncService == null) return;
        await SyncService.DeleteRemoteAsync(path);
    }

    public static string Export(JunglePath path)
        => JsonSerializer.Serialize(path, new JsonSerializerOptions { WriteIndented = true });

    /// <summary>
    /// A fresh Id and cleared sync state keep the imported copy from sharing identity with an
    /// existing path or its remote record. Malformed JSON returns null.
    /// </summary>
    public static JunglePath? Import(string json)
    {
        try
        {
            var p = JsonSerializer.Deserialize<JunglePath>(json);
            if (p != null) { p.Id = Guid.NewGuid(); p.IsSynced = false; p.SyncedUserId = null; }
            return p;
        }
        catch { return null; }
    }

    internal static bool BackupDeletedPaths(
        IReadOnlyList<JunglePath> paths, string reason, string userId)
        => BackupPaths(DeletedBackupPath, "DELETE", paths, reason, userId);

    internal static bool BackupOverwrittenPaths(
        IReadOnlyList<JunglePath> paths, string reason, string userId)
        => BackupPaths(OverwrittenBackupPath, "OVERWRITE", paths, reason, userId);

    private static bool BackupPaths(
        string file, string action, IReadOnlyList<JunglePath> paths, string reason, string userId)
    {
        // An empty batch counts as success without touching the disk.
        if (paths.Count == 0) return true;
        try
        {
            Directory.CreateDirectory(StoreDir);
            List<DeletedPathRecord> backups = new();
            // If the existing backup cannot be parsed, the exception returns false before anything
            // is written, so that file is left as it was.
            if (File.Exists(file))
                backups = JsonSerializer.Deserialize<List<DeletedPathRecord>>(
                    File.ReadAllText(file)) ?? new();

            var now = DateTimeOffset.Now;
            backups.AddRange(paths.Select(p => new DeletedPathRecord
            {
                DeletedAt = now,
                Reason = reason,
                UserId = userId,
                Path = p
            }));

            // Writing to a .tmp file and then moving it over the target avoids leaving a
            // half-written backup. The log append comes afterwards, so a failure there returns
            // false even though the backup was already stored.
            var temp = file + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(
                backups, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, file, overwrite: true);

            File.AppendAllLines(SyncLogPath, paths.Select(p =>
                $"{now:O}\t{action}\t{p.Id}\t{p.Name}\t{p.Champion}\tuser={userId}\t{reason}"));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    internal sealed class DeletedPathRecord
    {
        public DateTimeOffset DeletedAt { get; set; }
        public string Reason { get; set; } = "";
        public string? UserId { get; set; }
        public JunglePath? Path { get; set; }
    }

    /// <summary>
    /// Every path with the same champion key is deactivated before the target is activated. An
    /// unknown id changes nothing. Unlike Add and Update, no sync is started.
    /// </summary>
    public static void SetActiveForChampion(Guid id)
    {
        var target = _paths.FirstOrDefault(p => p.Id == id);
        if (target == null) return;
        string key = ChampionKey(target.Champion);

        foreach (var p in _paths)
        {
            if (ChampionKey(p.Champion) == key)
                p.IsActive = false;
        }

        target.IsActive = true;
        Save();
    }
}
