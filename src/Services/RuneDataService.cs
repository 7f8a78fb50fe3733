using System.Net.Http;
using System.Text.Json;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>Arbres, rangées et runes de l'éditeur de runes : tirés du client LoL
/// quand il tourne (/lol-perks), sinon de DDragon runesReforged.json. Les
/// fragments de stats viennent d'une table embarquée (DDragon ne les décrit pas).</summary>
public static class RuneDataService
{
    public sealed class Rune
    {
        public int Id { get; init; }
        public string Name { get; init; } = "";
        public string IconUrl { get; init; } = "";
    }

    /// <summary>Une rangée d'un arbre ; la rangée 0 porte les runes clés.</summary>
    public sealed class Slot
    {
        public List<Rune> Runes { get; init; } = new();
    }

    public sealed class Tree
    {
        public int Id { get; init; }
        public string Name { get; init; } = "";
        public string IconUrl { get; init; } = "";
        public List<Slot> Slots { get; init; } = new();
    }

    public sealed class Shard
    {
        public int Id { get; init; }
        public string Name => Loc.I.T.Game.Shards.ById(Id) ?? "";
        public string IconUrl { get; init; } = "";
    }

    private const string DDragonImg = "https://ddragon.leagueoflegends.com/cdn/img/";
    private static readonly HttpClient _http = new();
    private static List<Tree> _trees = new();

    public static IReadOnlyList<Tree> Trees => _trees;

    public static bool IsLoaded => _trees.Count > 0;

    public static Tree? TreeById(int id) => _trees.FirstOrDefault(t => t.Id == id);

    // Fragments : attaque, flex, défense (ids GameShardsDict).
    public static IReadOnlyList<IReadOnlyList<Shard>> ShardRows { get; } = new[]
    {
        new[] { ShardOf(5008, "AdaptiveForce"), ShardOf(5005, "AttackSpeed"), ShardOf(5007, "CDRScaling") },
        new[] { ShardOf(5008, "AdaptiveForce"), ShardOf(5010, "MovementSpeed"), ShardOf(5001, "HealthScaling") },
        new[] { ShardOf(5011, "HealthPlus"), ShardOf(5013, "Tenacity"), ShardOf(5001, "HealthScaling") },
    };

    private static Shard ShardOf(int id, string icon) =>
        new() { Id = id, IconUrl = $"{DDragonImg}perk-images/StatMods/StatMods{icon}Icon.png" };

    public static async Task LoadAsync()
    {
        if (IsLoaded) return;
        List<Tree>? trees = null;
        try
        {
            var styles = await ClientGetAsync("/lol-perks/v1/styles");
            var perks = styles == null ? null : await ClientGetAsync("/lol-perks/v1/perks");
            if (styles != null && perks != null) trees = ParseClient(styles, perks);
        }
        catch { }

        if (trees is not { Count: > 0 })
        {
            try
            {
                var version = await LiveGameService.GetVersion();
                trees = ParseDDragon(await _http.GetStringAsync(
                    $"https://ddragon.leagueoflegends.com/cdn/{version}/data/fr_FR/runesReforged.json"));
            }
            catch { /* client fermé et DDragon injoignable : IsLoaded reste faux */ }
        }

        if (trees is { Count: > 0 }) _trees = trees;
    }

    private static async Task<string?> ClientGetAsync(string path)
    {
        using var res = await LcuService.SendAsync(HttpMethod.Get, path);
        return res is { IsSuccessStatusCode: true } ? await res.Content.ReadAsStringAsync() : null;
    }

    /// <summary>Arbres d'un document runesReforged.json (icônes relatives au CDN DDragon).</summary>
    internal static List<Tree> ParseDDragon(string json)
    {
        using var doc = JsonDocument.Parse(json);
        return doc.RootElement.EnumerateArray().Select(t => new Tree
        {
            Id = t.GetProperty("id").GetInt32(),
            Name = Text(t, "name"),
            IconUrl = DDragonImg + Text(t, "icon"),
            Slots = t.GetProperty("slots").EnumerateArray().Select(s => new Slot
            {
                Runes = s.GetProperty("runes").EnumerateArray().Select(r => new Rune
                {
                    Id = r.GetProperty("id").GetInt32(),
                    Name = Text(r, "name"),
                    IconUrl = DDragonImg + Text(r, "icon"),
                }).ToList(),
            }).ToList(),
        }).ToList();
    }

    /// <summary>Arbres des styles du client (/lol-perks/v1/styles), runes nommées
    /// par /lol-perks/v1/perks. Les rangées de fragments (kStatMod) sont écartées.</summary>
    internal static List<Tree> ParseClient(string stylesJson, string perksJson)
    {
        using var perksDoc = JsonDocument.Parse(perksJson);
        var perks = new Dictionary<int, Rune>();
        foreach (var p in perksDoc.RootElement.EnumerateArray())
        {
            var id = p.GetProperty("id").GetInt32();
            perks[id] = new Rune { Id = id, Name = Text(p, "name"), IconUrl = ClientIconUrl(Text(p, "iconPath")) };
        }

        using var stylesDoc = JsonDocument.Parse(stylesJson);
        return stylesDoc.RootElement.EnumerateArray().Select(t => new Tree
        {
            Id = t.GetProperty("id").GetInt32(),
            Name = Text(t, "name"),
            IconUrl = ClientIconUrl(Text(t, "iconPath")),
            Slots = t.GetProperty("slots").EnumerateArray()
                .Where(s => Text(s, "type") != "kStatMod")
                .Select(s => new Slot
                {
                    Runes = s.GetProperty("perks").EnumerateArray()
                        .Select(id => perks.GetValueOrDefault(id.GetInt32()))
                        .OfType<Rune>().ToList(),
                }).ToList(),
        }).Where(t => t.Slots.Count > 0).OrderBy(t => t.Id).ToList();
    }

    // Les icônes du client (/lol-game-data/assets/v1/perk-…) demandent son jeton :
    // on pointe la même image sur le CDN DDragon.
    private static string ClientIconUrl(string path)
    {
        const string prefix = "/lol-game-data/assets/v1/";
        if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return "";
        return DDragonImg + path[prefix.Length..].Replace("perk-styles/", "perk-images/");
    }

    private static string Text(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";

    /// <summary>Page de runes en noms lisibles, pour le badge du Workshop.
    /// Vide sans page ; les noms inconnus (données non chargées) restent vides.</summary>
    public static RuneConfig ToConfig(RunePage? page)
    {
        if (page?.Primary == null || page.Secondary == null) return new RuneConfig();
        var runes = _trees.SelectMany(t => t.Slots).SelectMany(s => s.Runes)
            .GroupBy(r => r.Id).ToDictionary(g => g.Key, g => g.First().Name);
        string Name(int id) => runes.GetValueOrDefault(id) ?? "";
        return new RuneConfig
        {
            PrimaryPath = TreeById(page.Primary.Tree)?.Name ?? "",
            Keystone = Name(page.Primary.Keystone),
            PrimaryRunes = page.Primary.Perks.Select(Name).ToList(),
            SecondaryPath = TreeById(page.Secondary.Tree)?.Name ?? "",
            SecondaryRunes = page.Secondary.Perks.Select(Name).ToList(),
            Shards = (page.Shards ?? new()).Select(id => Loc.I.T.Game.Shards.ById(id) ?? "").ToList(),
        };
    }
}
