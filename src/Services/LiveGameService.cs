using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>Structure tombée (tourelle du nexus) : clé de <see cref="CampPositionService.NexusTurretVectors"/>
/// ("ORDER_P4"…) et heure de jeu de sa réapparition. L'équipe est celle qui possède la structure.</summary>
public sealed record DownedStructure(string Key, double RespawnAt)
{
    public string Team => Key.Split('_')[0];
}

/// <summary>État d'un ennemi tel que <see cref="TargetPriority"/> le classe.</summary>
public sealed class EnemyTargetSnapshot
{
    public string Champion { get; init; } = "";
    public string Position { get; init; } = "";
    public ChampionProfile? Profile { get; init; }
    /// <summary>Or estimé d'après le prix des objets (l'API ne donne pas l'or des autres joueurs).</summary>
    public int EstimatedGold { get; init; }
    public int Level { get; init; }
    public int Kills { get; init; }
    public int Deaths { get; init; }
    public int Assists { get; init; }
}

/// <summary>
/// Client de la Live Client Data API que la partie en cours sert sur cette machine
/// (certificat auto-signé). <see cref="RefreshCache"/> lit <c>allgamedata</c> une fois par tick ;
/// tous les <c>Get…</c> synchrones lisent ce cache. Partie injoignable = pas de partie : le cache
/// est vidé, ce n'est pas une erreur.
/// </summary>
public static class LiveGameService
{
    private const string LiveUrl = "https://127.0.0.1:2999/liveclientdata/allgamedata";
    private const string VersionsUrl = "https://ddragon.leagueoflegends.com/api/versions.json";
    private const string DDragonCdn = "https://ddragon.leagueoflegends.com/cdn/";
    private const int InhibRespawnSeconds = 300;
    private const int NexusTurretRespawnSeconds = 180;

    public sealed record TeamObjectiveCounts(int Drakes, bool SoulReached, int Herald, int GrubPacks, int Baron, int Elder);
    public sealed record TeamObjectivesData(TeamObjectiveCounts Ally, TeamObjectiveCounts Enemy);
    /// <summary>Somme des niveaux par équipe ; <see cref="Diff"/> = retard de l'équipe alliée.</summary>
    public sealed record TeamLevelsData(int Ally, int Enemy)
    {
        public int Diff => Enemy - Ally;
    }
    public sealed record LaneGoldDiff(string Position, int AllyGold, int EnemyGold)
    {
        public int Diff => AllyGold - EnemyGold;
    }
    /// <summary>Écart d'or estimé : <see cref="TeamDiff"/> = alliés − ennemis ; une ligne par poste allié.</summary>
    public sealed record GoldDiffData(int TeamDiff, LaneGoldDiff? MyLane, IReadOnlyList<LaneGoldDiff> Lanes);
    /// <summary>Inhibiteur tombé : clé de <see cref="CampPositionService.InhibitorOverlayPositions"/>, équipe propriétaire.</summary>
    public sealed record DownedInhib(string Key, string Team, double RespawnAt);
    public sealed record DragonInfo(string Element, string IconPath, string ColorHex);

    /// <summary>Remplace le handler HTTP (Live API et Data Dragon), réservé aux tests.</summary>
    internal static HttpMessageHandler? HttpHandlerOverride { get; set; }

    // Le jeu présente un certificat auto-signé : il n'est accepté qu'en boucle locale.
    private static readonly HttpClient _liveHttp = new(new HttpClientHandler
    {
        ServerCertificateCustomValidationCallback = (request, _, _, errors) =>
            errors == System.Net.Security.SslPolicyErrors.None || request.RequestUri?.IsLoopback == true
    }) { Timeout = TimeSpan.FromSeconds(2) };
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(10) };

    private static HttpClient Client(HttpClient normal) =>
        HttpHandlerOverride is { } h ? new HttpClient(h, disposeHandler: false) : normal;

    /// <summary>Instantané d'une lecture d'allgamedata, remplacé d'un bloc à chaque tick.</summary>
    private sealed class GameCache(JsonElement root, JsonDocument events, JsonDocument players)
    {
        public JsonElement Root { get; } = root;
        public JsonDocument Events { get; } = events;
        public JsonDocument Players { get; } = players;
        public JsonElement? Local { get; } = FindLocal(root, players.RootElement);
        public string LocalTeam => Local is { } p ? Str(p, "team") : "";
        public string AllyTeam => LocalTeam == "CHAOS" ? "CHAOS" : "ORDER";
        public string EnemyTeam => AllyTeam == "ORDER" ? "CHAOS" : "ORDER";
        public double GameTime => Root.TryGetProperty("gameData", out var g) ? Num(g, "gameTime") : 0;
        public IEnumerable<JsonElement> AllEvents => Events.RootElement.GetProperty("Events").EnumerateArray();
        public IEnumerable<JsonElement> Team(string team) =>
            Players.RootElement.EnumerateArray().Where(p => Str(p, "team") == team);
    }

    private static volatile GameCache? _cache;
    private static string? _version;
    private static double _baseAD = ChampionDataService.DefaultBaseAD;

    // =====================================================================
    // Lecture de la partie
    // =====================================================================
    public static async Task RefreshCache()
    {
        try
        {
            using var response = await Client(_liveHttp).GetAsync(LiveUrl);
            response.EnsureSuccessStatusCode();
            _cache = Parse(await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException)
        {
            _cache = null;   // jeu fermé ou écran de chargement : pas de partie
        }
        catch (Exception ex)
        {
            _cache = null;
            LogError("LiveGameService.RefreshCache", ex);
        }
    }

    private static GameCache Parse(string json)
    {
        var root = JsonDocument.Parse(json).RootElement;
        string events = ArrayOf(root.TryGetProperty("events", out var ev) ? ev : default, "Events").Any()
            ? ev.GetRawText() : "{\"Events\":[]}";
        string players = root.TryGetProperty("allPlayers", out var ap) && ap.ValueKind == JsonValueKind.Array
            ? ap.GetRawText() : "[]";
        return new GameCache(root, JsonDocument.Parse(events), JsonDocument.Parse(players));
    }

    /// <summary>Isolé pour que le JIT ne charge App (WPF) que sur une vraie erreur.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void LogError(string source, Exception ex) => App.LogError(source, ex);

    public static JsonDocument? GetCachedEventData() => _cache?.Events;
    public static JsonDocument? GetCachedPlayerList() => _cache?.Players;
    public static double GetGameTime() => _cache?.GameTime ?? 0;
    /// <summary>Mode de la partie (<c>gameData.gameMode</c> : "CLASSIC", "ARAM"…) ; "" sans partie.</summary>
    public static string GetGameMode() => _cache is { } c && c.Root.TryGetProperty("gameData", out var g) ? Str(g, "gameMode") : "";

    public static ActivePlayerData? GetActivePlayerData()
    {
        if (_cache is not { } c || !c.Root.TryGetProperty("activePlayer", out var a)
            || !a.TryGetProperty("championStats", out var s))
            return null;
        double ad = Num(s, "attackDamage");
        return new ActivePlayerData
        {
            Level = (int)Num(a, "level"),
            AbilityPower = Num(s, "abilityPower"),
            AttackDamage = ad,
            BonusAD = Math.Max(0, ad - _baseAD),
            AbilityHaste = Num(s, "abilityHaste"),
            MaxHealth = Num(s, "maxHealth"),
            CurrentGold = Num(a, "currentGold"),
        };
    }

    /// <summary>Rangs de Q, W, E, R.</summary>
    public static int[] GetAbilityLevels()
    {
        JsonElement abilities = default;
        bool known = _cache is { } c && c.Root.TryGetProperty("activePlayer", out var a)
                     && a.TryGetProperty("abilities", out abilities);
        return new[] { "Q", "W", "E", "R" }
            .Select(k => known && abilities.TryGetProperty(k, out var s) ? (int)Num(s, "abilityLevel") : 0)
            .ToArray();
    }

    public static string GetLocalPlayerChampion() => LocalField("championName");
    public static string GetLocalPlayerName() => LocalField("riotIdGameName");
    public static string GetLocalPlayerTeam() => LocalField("team");
    public static string GetLocalPlayerPosition() => LocalField("position");

    private static string LocalField(string name) => _cache?.Local is { } p ? Str(p, name) : "";

    /// <summary>Entrée de la liste des joueurs qui correspond au joueur actif.</summary>
    private static JsonElement? FindLocal(JsonElement root, JsonElement players)
    {
        if (!root.TryGetProperty("activePlayer", out var a)) return null;
        foreach (var name in new[] { "riotId", "summonerName", "riotIdGameName" }.Select(n => Str(a, n)))
            if (FindPlayer(players, name) is { } p) return p;
        return null;
    }

    private static JsonElement? FindPlayer(JsonElement players, string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (var p in players.EnumerateArray())
            if (Str(p, "riotIdGameName") == name || Str(p, "riotId") == name || Str(p, "summonerName") == name)
                return p;
        return null;
    }

    /// <summary>Équipe du joueur nommé par un événement (KillerName) ; null pour un sbire ou une tourelle.</summary>
    public static string? GetTeamFromPlayerList(JsonDocument players, string name) =>
        FindPlayer(players.RootElement, name) is { } p ? Str(p, "team") : null;

    public static List<(string ChampionName, string IconPath, bool IsDead)> GetTeamPlayersStatus(string team, JsonDocument playerList) =>
        playerList.RootElement.EnumerateArray()
            .Where(p => Str(p, "team") == team)
            .Select(p => (Str(p, "championName"), ChampionIcon(PlayerChampionKey(p), _version ?? ""),
                          p.TryGetProperty("isDead", out var d) && d.ValueKind == JsonValueKind.True))
            .ToList();

    // =====================================================================
    // Objectifs
    // =====================================================================
    private static IEnumerable<JsonElement> Events(string name) =>
        _cache?.AllEvents.Where(e => Str(e, "EventName") == name) ?? [];

    private static bool IsElder(JsonElement e) => Str(e, "DragonType") == "Elder";

    private static double? LastTime(IEnumerable<JsonElement> events) =>
        events.Select(e => (double?)Num(e, "EventTime")).LastOrDefault();

    private static (double Time, string Team)? LastKill(IEnumerable<JsonElement> events) =>
        _cache is { } c && events.LastOrDefault() is { ValueKind: JsonValueKind.Object } e
            ? (Num(e, "EventTime"), GetTeamFromPlayerList(c.Players, Str(e, "KillerName")) ?? "")
            : null;

    /// <summary>Dernier dragon tué, Ancien compris.</summary>
    public static double? GetLastDragonKillTime() => LastTime(Events("DragonKill"));
    public static double? GetLastBaronKillTime() => LastTime(Events("BaronKill"));
    public static double? GetLastHeraldKillTime() => LastTime(Events("HeraldKill"));
    public static double? GetLastVoidgrubKillTime() => LastTime(Events("HordeKill"));
    public static int GetVoidgrubKillCount() => Events("HordeKill").Count();
    public static int GetHeraldKillCount() => Events("HeraldKill").Count();
    public static (double Time, string Team)? GetLastBaronKill() => LastKill(Events("BaronKill"));
    public static (double Time, string Team)? GetLastElderKill() => LastKill(Events("DragonKill").Where(IsElder));

    public static double? GetTimeLeft(double? killTime, int respawnSeconds, double gameTime) =>
        killTime + respawnSeconds - gameTime is > 0 and var left ? left : null;

    public static TeamObjectivesData GetTeamObjectives()
    {
        if (_cache is not { } c)
            return new TeamObjectivesData(new(0, false, 0, 0, 0, 0), new(0, false, 0, 0, 0, 0));
        return new TeamObjectivesData(ObjectivesOf(c, c.AllyTeam), ObjectivesOf(c, c.EnemyTeam));
    }

    private static TeamObjectiveCounts ObjectivesOf(GameCache c, string team)
    {
        var mine = c.AllEvents.Where(e => GetTeamFromPlayerList(c.Players, Str(e, "KillerName")) == team).ToList();
        int Count(string name, Func<JsonElement, bool>? keep = null) =>
            mine.Count(e => Str(e, "EventName") == name && (keep == null || keep(e)));
        int drakes = Count("DragonKill", e => !IsElder(e));
        return new TeamObjectiveCounts(drakes, drakes >= 4, Count("HeraldKill"), Count("HordeKill") / 3,
            Count("BaronKill"), Count("DragonKill", IsElder));
    }

    /// <summary>
    /// Prochain dragon : l'élément que la faille annonce (<c>mapTerrain</c>), l'Ancien une fois une âme
    /// acquise, null tant qu'il est inconnu.
    /// </summary>
    public static DragonInfo? GetCurrentDragonInfo()
    {
        if (_cache is not { } c) return null;
        if (ObjectivesOf(c, "ORDER").SoulReached || ObjectivesOf(c, "CHAOS").SoulReached) return Dragons["Elder"];
        string terrain = c.Root.TryGetProperty("gameData", out var g) ? Str(g, "mapTerrain") : "";
        return Dragons.GetValueOrDefault(terrain);
    }

    private static readonly Dictionary<string, DragonInfo> Dragons = new()
    {
        ["Infernal"] = new("Infernal", "/Images/Monster/_infernaldrake.png", "#FF6A3D"),
        ["Ocean"] = new("Ocean", "/Images/Monster/_oceandrake.png", "#3DA5FF"),
        ["Mountain"] = new("Mountain", "/Images/Monster/_mountaindrake.png", "#B08A5A"),
        ["Cloud"] = new("Cloud", "/Images/Monster/_clouddrake.png", "#BFE6F2"),
        ["Hextech"] = new("Hextech", "/Images/Monster/_hextechdrake.png", "#2DD4C7"),
        ["Chemtech"] = new("Chemtech", "/Images/Monster/_chemtechdrake.png", "#9ACD32"),
        ["Elder"] = new("Elder", "/Images/Monster/_elderdrake.png", "#FFDD00"),
    };

    /// <summary>Inhibiteurs tombés et pas encore réapparus ("Barracks_T1_L1" → "ORDER_Top").</summary>
    public static List<DownedInhib> GetDownedInhibitors()
    {
        var downed = new Dictionary<string, DownedInhib>();
        foreach (var e in _cache?.AllEvents ?? [])
        {
            string name = Str(e, "EventName");
            if ((name == "InhibKilled" || name == "InhibRespawned")
                && Regex.Match(Str(e, name), @"Barracks_T([12])_([LCR])1") is { Success: true } m)
            {
                string team = m.Groups[1].Value == "1" ? "ORDER" : "CHAOS";
                string key = team + "_" + m.Groups[2].Value switch { "L" => "Top", "C" => "Mid", _ => "Bot" };
                if (name == "InhibKilled")
                    downed[key] = new DownedInhib(key, team, Num(e, "EventTime") + InhibRespawnSeconds);
                else
                    downed.Remove(key);
            }
        }
        double now = GetGameTime();
        return downed.Values.Where(d => d.RespawnAt > now).ToList();
    }

    /// <summary>Tourelles du nexus tombées ("Turret_T1_C_01_A" → "ORDER_P4"), réapparition 180 s plus tard.
    /// La correspondance 01/02 ↔ P4/P5 reste à vérifier en jeu.</summary>
    public static List<DownedStructure> GetDownedNexusTurrets()
    {
        var downed = new Dictionary<string, DownedStructure>();
        foreach (var e in Events("TurretKilled"))
            if (Regex.Match(Str(e, "TurretKilled"), @"Turret_T([12])_C_0([12])_A") is { Success: true } m)
            {
                string key = (m.Groups[1].Value == "1" ? "ORDER" : "CHAOS") + (m.Groups[2].Value == "1" ? "_P4" : "_P5");
                downed[key] = new DownedStructure(key, Num(e, "EventTime") + NexusTurretRespawnSeconds);
            }
        double now = GetGameTime();
        return downed.Values.Where(d => d.RespawnAt > now).ToList();
    }

    // =====================================================================
    // Joueurs ennemis, or et niveaux
    // =====================================================================
    private static readonly Dictionary<string, int> SummonerCooldowns = new()
    {
        ["SummonerFlash"] = 300, ["SummonerDot"] = 180, ["SummonerExhaust"] = 240, ["SummonerHeal"] = 240,
        ["SummonerHaste"] = 240, ["SummonerBoost"] = 240, ["SummonerBarrier"] = 180, ["SummonerTeleport"] = 360,
        ["SummonerSmite"] = 90, ["SummonerMana"] = 240, ["SummonerSnowball"] = 80,
    };

    /// <summary>Joueurs de l'équipe adverse ; liste vide sans partie.</summary>
    public static async Task<List<EnemyPlayer>> GetEnemyPlayers()
    {
        if (_cache == null) await RefreshCache();
        if (_cache is not { } c) return new List<EnemyPlayer>();
        string version;
        try { version = await GetVersion(); }
        catch (Exception) { version = ""; }   // sans Data Dragon : pas d'icônes, les timers restent utiles
        return c.Team(c.EnemyTeam).Select(p =>
        {
            string key = PlayerChampionKey(p);
            p.TryGetProperty("summonerSpells", out var spells);
            return new EnemyPlayer
            {
                SummonerName = Str(p, "riotIdGameName"),
                ChampionName = Str(p, "championName"),
                ChampionKey = key,
                ChampionIconPath = ChampionIcon(key, version),
                Position = Str(p, "position"),
                Spell1 = Summoner(spells, "summonerSpellOne", version),
                Spell2 = Summoner(spells, "summonerSpellTwo", version),
            };
        }).ToList();
    }

    private static EnemySummoner Summoner(JsonElement spells, string slot, string version)
    {
        if (spells.ValueKind != JsonValueKind.Object || !spells.TryGetProperty(slot, out var s)) return new EnemySummoner();
        // "GeneratedTip_SummonerSpell_SummonerFlash_DisplayName" → "SummonerFlash" (variantes ramenées au sort de base)
        string raw = Str(s, "rawDisplayName").Replace("GeneratedTip_SummonerSpell_", "").Replace("_DisplayName", "");
        int at = raw.IndexOf("Summoner", StringComparison.Ordinal);
        string key = at >= 0 ? raw[at..] : raw;
        key = SummonerCooldowns.Keys.FirstOrDefault(k => key.StartsWith(k, StringComparison.Ordinal)) ?? key;
        return new EnemySummoner
        {
            SpellName = Str(s, "displayName"),
            Cooldown = SummonerCooldowns.GetValueOrDefault(key),
            IconPath = $"{DDragonCdn}{version}/img/spell/{key}.png",
        };
    }

    public static IReadOnlyList<EnemyTargetSnapshot> GetEnemyTargets()
    {
        if (_cache is not { } c) return Array.Empty<EnemyTargetSnapshot>();
        return c.Team(c.EnemyTeam).Select(p =>
        {
            p.TryGetProperty("scores", out var s);
            string champion = Str(p, "championName");
            return new EnemyTargetSnapshot
            {
                Champion = champion,
                Position = Str(p, "position"),
                Profile = ChampionClassifier.Classify(champion),
                EstimatedGold = EstimatedGold(p),
                Level = (int)Num(p, "level"),
                Kills = (int)Num(s, "kills"),
                Deaths = (int)Num(s, "deaths"),
                Assists = (int)Num(s, "assists"),
            };
        }).ToList();
    }

    /// <summary>Or estimé d'un joueur : valeur de ses objets (prix × quantité).</summary>
    private static int EstimatedGold(JsonElement player) =>
        player.TryGetProperty("items", out var items) && items.ValueKind == JsonValueKind.Array
            ? items.EnumerateArray().Sum(i => (int)(Num(i, "price") * Math.Max(1, Num(i, "count"))))
            : 0;

    private static readonly string[] Positions = { "TOP", "JUNGLE", "MIDDLE", "BOTTOM", "UTILITY" };

    /// <summary>Écart d'or estimé, par équipe et par poste (ordre du tableau des scores).</summary>
    public static GoldDiffData GetGoldDiff()
    {
        if (_cache is not { } c) return new GoldDiffData(0, null, Array.Empty<LaneGoldDiff>());
        var allies = c.Team(c.AllyTeam)
            .OrderBy(p => Array.IndexOf(Positions, PositionOf(p)) is var i and >= 0 ? i : Positions.Length).ToList();
        var enemies = c.Team(c.EnemyTeam).ToList();
        var enemyPositions = enemies.Select(PositionOf).ToList();
        var lanes = new List<LaneGoldDiff>();
        LaneGoldDiff? mine = null;
        for (int i = 0; i < allies.Count; i++)
        {
            int j = LaneOpponentIndex(PositionOf(allies[i]), i, enemyPositions);
            if (j < 0) break;
            var row = new LaneGoldDiff(PositionOf(allies[i]), EstimatedGold(allies[i]), EstimatedGold(enemies[j]));
            lanes.Add(row);
            if (c.Local is { } me && Identity(me) == Identity(allies[i]))
                mine = row;
        }
        return new GoldDiffData(allies.Sum(EstimatedGold) - enemies.Sum(EstimatedGold), mine, lanes);
    }

    private static string Identity(JsonElement p) => Str(p, "riotId") + "|" + Str(p, "summonerName") + "|" + Str(p, "riotIdGameName");

    public static TeamLevelsData GetTeamLevels() =>
        _cache is { } c
            ? new TeamLevelsData(c.Team(c.AllyTeam).Sum(p => (int)Num(p, "level")), c.Team(c.EnemyTeam).Sum(p => (int)Num(p, "level")))
            : new TeamLevelsData(0, 0);

    public static string PositionOf(JsonElement player) => Str(player, "position");

    /// <summary>Ennemi du même poste ; à défaut le même rang s'il existe, sinon le premier ; −1 sans ennemi.</summary>
    public static int LaneOpponentIndex(string myPosition, int myIndex, IReadOnlyList<string> enemyPositions)
    {
        if (enemyPositions.Count == 0) return -1;
        for (int i = 0; !string.IsNullOrEmpty(myPosition) && i < enemyPositions.Count; i++)
            if (enemyPositions[i] == myPosition) return i;
        return myIndex >= 0 && myIndex < enemyPositions.Count ? myIndex : 0;
    }

    // =====================================================================
    // Noms de champions et Data Dragon
    // =====================================================================
    /// <summary>Clé de comparaison : lettres et chiffres en minuscules ("Kai'Sa" → "kaisa"), sans alias.</summary>
    public static string ChampionKey(string? champion) =>
        new string((champion ?? "").Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());

    private static readonly Dictionary<string, string> DDragonIds = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Wukong"] = "MonkeyKing", ["Nunu & Willump"] = "Nunu", ["Renata Glasc"] = "Renata", ["LeBlanc"] = "Leblanc",
        ["Kai'Sa"] = "Kaisa", ["Kha'Zix"] = "Khazix", ["Cho'Gath"] = "Chogath", ["Vel'Koz"] = "Velkoz",
        ["Bel'Veth"] = "Belveth",
    };

    /// <summary>Identifiant Data Dragon d'un nom affiché ("Dr. Mundo" → "DrMundo", "Wukong" → "MonkeyKing").</summary>
    public static string NormalizeChampionName(string champion) =>
        DDragonIds.TryGetValue(champion.Trim(), out var id)
            ? id
            : champion.Replace("& Willump", "").Replace("'", "").Replace(".", "").Replace(" ", "");

    /// <summary>Clé Data Dragon du champion d'un joueur : suffixe de <c>rawChampionName</c>.</summary>
    internal static string PlayerChampionKey(JsonElement player)
    {
        const string prefix = "game_character_displayname_";
        string raw = Str(player, "rawChampionName");
        return raw.StartsWith(prefix, StringComparison.Ordinal) ? raw[prefix.Length..] : NormalizeChampionName(Str(player, "championName"));
    }

    internal static string ChampionIcon(string key, string version) => $"{DDragonCdn}{version}/img/champion/{key}.png";

    /// <summary>Dernière version Data Dragon, lue une fois.</summary>
    public static async Task<string> GetVersion()
    {
        if (_version != null) return _version;
        string json = await Client(_http).GetStringAsync(VersionsUrl);
        using JsonDocument doc = JsonDocument.Parse(json);
        string version = doc.RootElement[0].GetString() ?? string.Empty;
        if (version.Length > 0) _version = version;
        return version;
    }

    // =====================================================================
    // Sorts du joueur local (données Meraki de ChampionDataService)
    // =====================================================================
    /// <summary>Retient l'AD de base du champion au niveau donné, pour <see cref="ActivePlayerData.BonusAD"/>.</summary>
    public static Task RefreshBaseAD(string championKey, int level) => Task.Run(() =>
    {
        ChampionDataService.TryGetBaseAD(championKey, level, out double baseAD);
        _baseAD = baseAD;
    });

    /// <summary>Passif, Q, W, E, R du champion ; null s'il est inconnu.</summary>
    public static Task<SpellData[]?> GetChampionSpells(string championKey) => Task.Run(() =>
        ChampionDataService.TryGetChampion(championKey, out var champion) ? SpellsFrom(champion) : null);

    private static readonly Dictionary<string, string> RatioStats = new(StringComparer.OrdinalIgnoreCase)
    {
        ["% AP"] = "@AbilityPower@", ["% AD"] = "@AttackDamage@", ["% bonus AD"] = "@BonusAttackDamage@",
        ["% maximum health"] = "@MaxHealth@", ["% bonus health"] = "@BonusHealth@",
    };

    /// <summary>
    /// Sorts au format Meraki : pour chaque sort, le premier barème dont l'attribut parle de dégâts donne
    /// les dégâts fixes par rang (modificateur sans unité) et les ratios (unités "% AP", "% AD"…).
    /// </summary>
    internal static SpellData[]? SpellsFrom(JsonElement champion)
    {
        if (!champion.TryGetProperty("abilities", out var abilities)) return null;
        var spells = new List<SpellData>();
        foreach (var id in new[] { "P", "Q", "W", "E", "R" })
        {
            if (!abilities.TryGetProperty(id, out var list) || list.ValueKind != JsonValueKind.Array || list.GetArrayLength() == 0)
                return null;
            var ability = list[0];
            var spell = new SpellData { Id = id, Name = Str(ability, "name"), Cost = FirstValues(ability, "cost"), Cooldown = FirstValues(ability, "cooldown") };
            var leveling = ArrayOf(ability, "effects").SelectMany(e => ArrayOf(e, "leveling"))
                .FirstOrDefault(l => Str(l, "attribute").Contains("Damage", StringComparison.OrdinalIgnoreCase));
            var modifiers = ArrayOf(leveling, "modifiers").ToList();
            foreach (var m in modifiers)
            {
                var values = ArrayOf(m, "values").Select(Dbl).ToList();
                string unit = ArrayOf(m, "units").Select(u => u.GetString()?.Trim() ?? "").FirstOrDefault() ?? "";
                if (unit.Length == 0 && spell.Damage.Count == 0) spell.Damage = values;
                else if (RatioStats.TryGetValue(unit, out var stat) && values.Count > 0) spell.Ratios.Add((stat, values[0] / 100.0));
            }
            int ranks = modifiers.Select(m => ArrayOf(m, "values").Count()).DefaultIfEmpty(0).Max();
            if (spell.Damage.Count == 0 && spell.Ratios.Count > 0) spell.Damage = Enumerable.Repeat(0.0, Math.Max(1, ranks)).ToList();
            spell.MaxRank = id == "P" ? 1 : Math.Max(1, spell.Damage.Count > 0 ? spell.Damage.Count : spell.Cooldown.Count);
            spells.Add(spell);
        }
        return spells.ToArray();
    }

    private static List<double> FirstValues(JsonElement ability, string name) =>
        ability.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Object
            ? ArrayOf(v, "modifiers").Take(1).SelectMany(m => ArrayOf(m, "values")).Select(Dbl).ToList()
            : new List<double>();

    // =====================================================================
    // Lecture JSON tolérante
    // =====================================================================
    private static IEnumerable<JsonElement> ArrayOf(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var a) && a.ValueKind == JsonValueKind.Array
            ? a.EnumerateArray() : [];

    internal static string Str(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() ?? "" : "";

    private static double Num(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) ? Dbl(v) : 0;

    private static double Dbl(JsonElement v) => v.ValueKind == JsonValueKind.Number ? v.GetDouble() : 0;
}
