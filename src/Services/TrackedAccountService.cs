/*
 * Keeps a persistent list of tracked accounts keyed by RealPuuid, compared case-insensitively, in
 * a JSON file whose folder tests can redirect. The static constructor loads the file on first use
 * of the class. AddOrUpdate, Remove and SetLastUsed change the list and rewrite the whole file. A
 * file that cannot be read or parsed is copied to a .bak. If even that copy fails, saving is
 * switched off until the next load, so the unreadable file is never overwritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// Historique des comptes League suivis : le vrai PUUID rattaché au nom et la dernière utilisation.
    /// </summary>
    public static class TrackedAccountService
    {
        /// <summary>Racine du dossier de stockage. null = %AppData% (prod) ; les tests injectent un dossier jetable.</summary>
        internal static string? StoreDirOverride { get; set; }

        /// <summary>
        /// Evaluated on every access, so setting StoreDirOverride and then calling ReloadFromDisk
        /// moves all later loads and saves to the new folder.
        /// </summary>
        private static string StoreDir => StoreDirOverride
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Logiciel-Assistant-LOL");

        private static string StorePath => Path.Combine(StoreDir, "tracked-accounts.json");

        private static List<TrackedAccount> _accounts = new();

        /// <summary>
        /// While true, Save returns without writing. Only Load resets it.
        /// </summary>
        private static bool _saveBlocked;

        /// <summary>Comptes connus (ordre d'ajout).</summary>
        public static IReadOnlyList<TrackedAccount> All => _accounts;

        static TrackedAccountService() => Load();

        private static void Load()
        {
            // State is reset before reading, so a reload never keeps accounts or a save block from
            // an earlier load. A missing file therefore ends with an empty list and saves allowed.
            _accounts = new List<TrackedAccount>();
            _saveBlocked = false;
            try
            {
                if (!File.Exists(StorePath)) return;
                _accounts = JsonSerializer.Deserialize<List<TrackedAccount>>(File.ReadAllText(StorePath)) ?? new List<TrackedAccount>();
            }
            catch
            {
                _accounts = new List<TrackedAccount>();
                // Runs only after a read or parse failure. If the copy also throws, no backup
                // exists, so saves are blocked to keep the original file as it is.
                try { File.Copy(StorePath, StorePath + ".bak", true); }
                catch { _saveBlocked = true; }
            }
        }

        private static void Save()
        {
            if (_saveBlocked) return;
            try
            {
                Directory.CreateDirectory(StoreDir);
                File.WriteAllText(StorePath, JsonSerializer.Serialize(_accounts, new JsonSerializerOptions { WriteIndented = true }));
            }
            catch { }
        }

        /// <summary>Crée le compte (clé = vrai PUUID) ou met le nom à jour s'il existe déjà. Le compte devient le plus récent.</summary>
        public static void AddOrUpdate(TrackedAccount account)
        {
            if (account == null || string.IsNullOrEmpty(account.RealPuuid)) return;
            // Matching ignores case, so "ABC" and "abc" update the same entry.
            var existing = _accounts.FirstOrDefault(a => string.Equals(a.RealPuuid, account.RealPuuid, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                // Null or empty incoming GameName, TagLine and Region keep the stored values. Name
                // is skipped only when null, so an empty Name does replace it.
                if (!string.IsNullOrEmpty(account.GameName)) existing.GameName = account.GameName;
                if (!string.IsNullOrEmpty(account.TagLine)) existing.TagLine = account.TagLine;
                if (!string.IsNullOrEmpty(account.Region)) existing.Region = account.Region;
                if (account.Name != null) existing.Name = account.Name;
                // The incoming object is not stored; only its non-empty fields are copied onto the
                // existing entry, and it becomes the most recently used.
                existing.LastUsed = DateTime.Now;
            }
            else
            {
                // A caller-supplied AddedAt is kept; the default DateTime.MinValue is replaced
                // with the current time.
                account.AddedAt = account.AddedAt == DateTime.MinValue ? DateTime.Now : account.AddedAt;
                account.LastUsed = DateTime.Now;
                _accounts.Add(account);
            }
            Save();
        }

        public static void Remove(string realPuuid)
        {
            // Writes the file only when at least one entry matched and was removed.
            if (_accounts.RemoveAll(a => string.Equals(a.RealPuuid, realPuuid, StringComparison.OrdinalIgnoreCase)) > 0) Save();
        }

        public static void SetLastUsed(string realPuuid)
        {
            var existing = _accounts.FirstOrDefault(a => string.Equals(a.RealPuuid, realPuuid, StringComparison.OrdinalIgnoreCase));
            // An unknown id changes nothing and triggers no save.
            if (existing != null) { existing.LastUsed = DateTime.Now; Save(); }
        }

        /// <summary>Relit le fichier depuis le disque.</summary>
        internal static void ReloadFromDisk() => Load();
    }
}
