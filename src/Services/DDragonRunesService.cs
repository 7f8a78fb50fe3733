using System.Net.Http;
using System.Text.Json;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>Référentiel des icônes de runes DDragon, indexées par id de rune.
/// Chargement opportuniste : tant qu'il n'aboutit pas, toute consultation
/// renvoie null et la ligne de joueur n'a simplement pas d'icône de rune.</summary>
public static class DDragonRunesService
{
    private static readonly HttpClient _http = new();
    private static bool _loaded;
    private static Dictionary<int, string> _keystoneIcons = new();

    public static string? KeystoneIcon(int keystoneId)
        => _keystoneIcons.TryGetValue(keystoneId, out var icon) ? icon : null;

    /// <summary>Charge la dernière version connue, une fois ; ne gêne
    /// personne si ça échoue.</summary>
    public static async Task LoadAsync()
    {
        if (_loaded) return;
        try
        {
            var versionsJson = await _http.GetStringAsync("https://ddragon.leagueoflegends.com/api/versions.json");
            using var versionsDoc = JsonDocument.Parse(versionsJson);
            // The first entry is used as the version; an empty array throws and the catch leaves
            // the service unloaded.
            var version = versionsDoc.RootElement[0].GetString() ?? "";

            var runesJson = await _http.GetStringAsync($"https://ddragon.leagueoflegends.com/cdn/{version}/data/fr_FR/runesReforged.json");
            using var runesDoc = JsonDocument.Parse(runesJson);
            var icons = new Dictionary<int, string>();
            foreach (var tree in runesDoc.RootElement.EnumerateArray())
            {
                if (!tree.TryGetProperty("slots", out var slots)) continue;
                foreach (var slot in slots.EnumerateArray())
                {
                    if (!slot.TryGetProperty("runes", out var runes)) continue;
                    foreach (var rune in runes.EnumerateArray())
                    {
                        var id = rune.TryGetProperty("id", out var idEl) ? idEl.GetInt32() : 0;
                        var icon = rune.TryGetProperty("icon", out var iconEl) ? iconEl.GetString() ?? "" : "";
                        // Runes lacking a positive id or an icon are skipped; a repeated id keeps
                        // the last icon.
                        if (id > 0 && icon.Length > 0) icons[id] = icon;
                    }
                }
            }
            // The map is built in full and then swapped in, so readers never see it half filled.
            _keystoneIcons = icons;
            // An empty result leaves the flag false, so the next call tries again.
            _loaded = icons.Count > 0;
        }
        catch { /* warning silencieux */ }
    }
}
