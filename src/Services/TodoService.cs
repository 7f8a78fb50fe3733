/*
 * Keeps every to-do list in memory as a static collection mirrored to one JSON file under the
 * user's application data folder. Load replaces the collection from disk. Each mutating method
 * changes the lists in memory and then calls Save, which rewrites the whole file. SetActive and
 * ClearActive clear every active flag before setting any, and ResetChecks acts only on the first
 * active list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services
{
    public static class TodoService
    {
        private static readonly string _filePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Logiciel-Assistant-LOL",
            "todolists.json");

        private static List<TodoList> _lists = new();
        /// <summary>
        /// Set when the file existed but could not be read or parsed. The next Save then copies the
        /// unreadable file to a .bak beside it before overwriting it.
        /// </summary>
        private static bool _loadFailed;

        public static List<TodoList> Lists => _lists;
        /// <summary>
        /// If several lists carry IsActive, the first in list order wins.
        /// </summary>
        public static TodoList? ActiveList => _lists.FirstOrDefault(l => l.IsActive);

        public static void Load()
        {
            try
            {
                // A missing file leaves the lists already in memory untouched and does not change
                // the failure flag.
                if (!File.Exists(_filePath)) return;
                var json = File.ReadAllText(_filePath);
                // A JSON literal null deserializes to null, which becomes an empty list.
                _lists = JsonSerializer.Deserialize<List<TodoList>>(json) ?? new List<TodoList>();
                _loadFailed = false;
            }
            catch
            {
                _lists = new List<TodoList>();
                _loadFailed = true;
            }
        }

        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
                // Only the first save after a failed load makes the backup. The flag is then
                // cleared, so later saves overwrite the file directly.
                if (_loadFailed)
                {
                    if (File.Exists(_filePath)) File.Copy(_filePath, _filePath + ".bak", true);
                    _loadFailed = false;
                }
                var json = JsonSerializer.Serialize(_lists, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(_filePath, json);
            }
            catch { }
        }

        public static void Add(TodoList list)
        {
            _lists.Add(list);
            Save();
        }

        public static void Remove(Guid id)
        {
            _lists.RemoveAll(l => l.Id == id);
            Save();
        }

        public static void SetActive(Guid id)
        {
            // Clearing every flag first leaves at most one list active. An unknown id leaves none
            // active but still saves.
            foreach (var l in _lists) l.IsActive = false;
            var target = _lists.FirstOrDefault(l => l.Id == id);
            if (target != null) target.IsActive = true;
            Save();
        }

        public static void ClearActive()
        {
            foreach (var l in _lists) l.IsActive = false;
            Save();
        }

        public static void ResetChecks()
        {
            var active = ActiveList;
            if (active == null) return;
            foreach (var item in active.Items) item.IsChecked = false;
            Save();
        }
    }
}
