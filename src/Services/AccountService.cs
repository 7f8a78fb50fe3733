using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Logiciel_Assistant_LOL.Services
{
    public class KnownAccount
    {
        public string Puuid { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string GameName { get; set; } = "";
        public string GameTag { get; set; } = "";
        public string Label => !string.IsNullOrEmpty(GameName) && !string.IsNullOrEmpty(GameTag)
            ? $"{GameName}#{GameTag}"
            : DisplayName;
        // PUUID réel du compte, distinct de la clé Puuid.
        public string RealPuuid { get; set; } = "";
        public System.DateTime LastUsed { get; set; } = System.DateTime.MinValue;
    }

    public static class AccountService
    {
        internal static string? StorePathOverride { get; set; }
        private static string StorePath => StorePathOverride ?? Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
            "Logiciel-Assistant-LOL", "accounts.json");

        private static List<KnownAccount> _accounts = new();

        public static IReadOnlyList<KnownAccount> Accounts => _accounts;

        static AccountService() => Load();

        private static void Load()
        {
            try
            {
                if (!File.Exists(StorePath)) { return; }
                var json = File.ReadAllText(StorePath);
                _accounts = JsonSerializer.Deserialize<List<KnownAccount>>(json) ?? new List<KnownAccount>();
            }
            catch
            {
                _accounts = new List<KnownAccount>();
                try { File.Copy(StorePath, StorePath + ".bak", true); } catch { }
            }
        }

        private static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
                var json = JsonSerializer.Serialize(_accounts, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(StorePath, json);
            }
            catch { }
        }

        public static void AddOrUpdate(string puuid, string displayName, string gameName = "", string gameTag = "")
        {
            var existing = _accounts.FirstOrDefault(a => a.Puuid == puuid);
            if (existing != null)
            {
                if (!string.IsNullOrEmpty(displayName)) { existing.DisplayName = displayName; }
                if (!string.IsNullOrEmpty(gameName)) { existing.GameName = gameName; }
                if (!string.IsNullOrEmpty(gameTag)) { existing.GameTag = gameTag; }
                existing.LastUsed = System.DateTime.Now;
            }
            else
            {
                _accounts.Add(new KnownAccount
                {
                    Puuid = puuid,
                    DisplayName = displayName,
                    GameName = gameName,
                    GameTag = gameTag,
                    LastUsed = System.DateTime.Now
                });
            }
            Save();
        }

        public static void SetLastUsed(string puuid)
        {
            var existing = _accounts.FirstOrDefault(a => a.Puuid == puuid);
            if (existing != null) { existing.LastUsed = System.DateTime.Now; Save(); }
        }

        public static void SetRealPuuid(string keyPuuid, string realPuuid)
        {
            var existing = _accounts.FirstOrDefault(a => a.Puuid == keyPuuid);
            if (existing != null && existing.RealPuuid != realPuuid)
            {
                existing.RealPuuid = realPuuid;
                Save();
            }
        }

        public static KnownAccount? GetLastUsed()
            => _accounts.OrderByDescending(a => a.LastUsed).FirstOrDefault();
    }
}
