/*
 * Keeps an in-memory list of match-ups, saved as indented JSON in the user's application-data
 * folder. Load must run first. It replaces the list from disk, copies the file to a one-time
 * backup, then normalizes each ally and enemy champion. Add, Remove and Update each change the
 * list and then rewrite the whole file through Save, which ignores any write error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

public static class MatchUpService
{
    private static readonly string _filePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Logiciel-Assistant-LOL", "matchups.json");
    private static readonly string _backupPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Logiciel-Assistant-LOL", "matchups.pre-role.backup.json");

    private static List<MatchUp> _matchUps = [];

    public static List<MatchUp> MatchUps => _matchUps;

    public static void Load()
    {
        try
        {
            if (!File.Exists(_filePath)) return;
            _matchUps = JsonSerializer.Deserialize<List<MatchUp>>(File.ReadAllText(_filePath)) ?? [];
            // The backup is written only while none exists, so later loads never replace the first
            // copy.
            BackupOnce();
            Migrate();
        }
        catch
        {
            _matchUps = [];
            // Any parse or migration failure empties the list and keeps the unreadable file aside
            // as matchups.corrupt.json, since the next Save overwrites matchups.json.
            try { File.Copy(_filePath, Path.ChangeExtension(_filePath, ".corrupt.json"), true); } catch { }
        }
    }

    private static void BackupOnce()
    {
        try
        {
            if (!File.Exists(_backupPath)) File.Copy(_filePath, _backupPath);
        }
        catch { }
    }

    private static void Migrate()
    {
        foreach (var champ in _matchUps.SelectMany(m => m.Allies.Concat(m.Enemies)))
        {
            champ.Role = MatchUpRoles.Normalize(champ.Role);
            // Clamping follows normalization because the allowed level range depends on the
            // normalized role.
            champ.Level = MatchUpRoles.ClampLevel(champ.Level, champ.Role);
        }
    }

    public static void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            File.WriteAllText(_filePath, JsonSerializer.Serialize(_matchUps, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
    }

    public static void Add(MatchUp matchUp)
    {
        _matchUps.Add(matchUp);
        Save();
    }

    public static void Remove(Guid id)
    {
        _matchUps.RemoveAll(m => m.Id == id);
        Save();
    }

    public static void Update(MatchUp matchUp)
    {
        var idx = _matchUps.FindIndex(m => m.Id == matchUp.Id);
        // A match-up with an unknown Id is appended, so Update also adds.
        if (idx >= 0)
            _matchUps[idx] = matchUp;
        else
            _matchUps.Add(matchUp);
        Save();
    }
}
