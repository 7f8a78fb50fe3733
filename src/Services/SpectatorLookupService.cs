// Lookup temps réel « en ce moment » : découverte de partie via le backend — Riot-ID → partie en direct
// (participants) — et rang d'un joueur par puuid, avec jointure des participants serveur sur la
// composition locale.
using System.Net.Http;
using System.Text.Json;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Stateless helpers: the network calls go through the backend, and the Map*, Plan*, Apply* and
/// formatting methods do no IO.
/// </summary>
public static class SpectatorLookupService
{
    public const string Platform = "euw1";
    private const string LiveGameFn = "riot-live-game";
    private const string RankFn     = "riot-rank";
    private const string SoloQueue  = "RANKED_SOLO_5x5";
    private const string FlexQueue  = "RANKED_FLEX_SR";

    /// <summary>Riot : teamId 100 = blue side (côté Order), 200 = côté Chaos.</summary>
    public static TeamSide SideFromTeamId(int teamId) => teamId switch
    {
        100 => TeamSide.Order,
        200 => TeamSide.Chaos,
        _   => TeamSide.Unknown,
    };

    // Borne côté appelant : un POST coincé (réseau lent) ne doit pas bloquer l'appelant.
    private static readonly TimeSpan CallBudget = TimeSpan.FromSeconds(12);

    /// <summary>
    /// Résout un Riot-ID (« player#tag ») en participants d'une partie en direct via le backend
    /// (fonction Spectator côté serveur). <paramref name="platform"/> — code de la plateforme,
    /// défaut <see cref="Platform"/>.
    /// </summary>
    public static async Task<LiveLookupResult> GetLiveGameByRiotIdAsync(string riotId, string platform = Platform)
    {
        // Double garde sur le format.
        var parts = (riotId ?? "").Split('#');
        // Exactly one '#' with non-blank parts on both sides: "a#b#c", "a#" or "name" all give
        // BadRequest.
        if (parts.Length != 2 || string.IsNullOrWhiteSpace(parts[0]) || string.IsNullOrWhiteSpace(parts[1]))
            return new LiveLookupResult { Outcome = LiveLookupOutcome.BadRequest };
        var backend = WyrmBackendService.Instance;
        // No backend instance is reported as Network, the same outcome as a timeout.
        if (backend is null)
            return new LiveLookupResult { Outcome = LiveLookupOutcome.Network };

        var payload = new Dictionary<string, string>
        {
            ["gameName"] = parts[0], ["tagLine"] = parts[1], ["platform"] = platform,
        };
        var (status, body) = await WithBudget(backend.GetFunctionRawAsync(LiveGameFn, payload));
        return MapLookup(status, body);
    }

    /// <summary>
    /// Mapping pur status+corps → résultat live (pas d'IO — testable). Échec réseau → HttpStatus 0 :
    /// aucun statut HTTP fabriqué.
    /// </summary>
    public static LiveLookupResult MapLookup(int status, JsonElement? body)
    {
        // HttpStatus keeps the raw status for every outcome; 0 means no HTTP answer at all.
        var result = new LiveLookupResult { HttpStatus = status };
        if (status == 0) { result.Outcome = LiveLookupOutcome.Network; return result; }
        // A 200 without a body falls through to the failure mapping and ends as ServerError, since
        // 200 is not in the switch.
        if (status == 200 && body is { } okBody)
        {
            result.RequestedPuuid = GetString(okBody, "requested_puuid");
            // Only a JSON true counts as in game; a missing flag, false or the string "true" all
            // give NotInGame.
            if (!(okBody.TryGetProperty("in_game", out var inGame) && inGame.ValueKind == JsonValueKind.True))
            {
                result.Outcome = LiveLookupOutcome.NotInGame;
                return result;
            }
            result.Outcome = LiveLookupOutcome.InGame;
            if (okBody.TryGetProperty("game", out var gameInfo))
                result.GameId = GetLong(gameInfo, "gameId");
            if (okBody.TryGetProperty("participants", out var participants) && participants.ValueKind == JsonValueKind.Array)
            {
                foreach (var p in participants.EnumerateArray())
                    result.Participants.Add(new LiveParticipant
                    {
                        Puuid = GetString(p, "puuid"),
                        RiotId = GetString(p, "riotId"),
                        TeamId = GetInt(p, "teamId"),
                        ChampionId = GetInt(p, "championId"),
                        Bot = p.TryGetProperty("bot", out var bot) && bot.ValueKind == JsonValueKind.True,
                    });
            }
            return result;
        }

        // Échec : distinguer permanent / transitoire / configuration pour message et auto-refresh.
        var reason = body is { } errBody ? GetString(errBody, "reason") : "";
        // Retry hints are read for every failing status; absent or non-integer values stay null.
        result.RetryAfterS = body is { } e1 ? GetNullableInt(e1, "retry_after_s") : null;
        result.ResetsInS = body is { } e2 ? GetNullableInt(e2, "resets_in") : null;
        result.Outcome = status switch
        {
            400 => LiveLookupOutcome.BadRequest,
            403 => LiveLookupOutcome.Disabled,
            404 => LiveLookupOutcome.NotFound,
            429 => LiveLookupOutcome.RateLimited,
            503 => reason == "riot_busy" ? LiveLookupOutcome.RiotBusy : LiveLookupOutcome.QuotaExceeded,
            _   => LiveLookupOutcome.ServerError,
        };
        return result;
    }

    /// <summary>Rang d'un joueur via la fonction backend riot-rank.</summary>
    public static async Task<LiveRank> GetRankByPuuidAsync(string puuid, string platform = Platform)
    {
        var backend = WyrmBackendService.Instance;
        // A blank puuid or missing backend gives Unavailable without any request.
        if (backend is null || string.IsNullOrWhiteSpace(puuid))
            return LiveRank.Unavailable;
        var payload = new Dictionary<string, string>
        {
            ["puuid"] = puuid, ["platform"] = platform,
        };
        var (status, body) = await WithBudget(backend.GetFunctionRawAsync(RankFn, payload));
        return MapRank(status, body);
    }

    /// <summary>Mapping pur riot-rank → état rang (pas d'IO — testable).</summary>
    public static LiveRank MapRank(int status, JsonElement? body)
    {
        // 2xx ≠ 200 exact : un 201/202/206 doit mapper, pas neutraliser le rang.
        if (status < 200 || status >= 300 || body is not { } okBody)
            return LiveRank.Unavailable;
        var entry = PickRankedEntry(okBody);
        if (entry is null)
            return LiveRank.Unranked;
        return new LiveRank
        {
            Status = LiveRankStatus.Ranked,
            Tier = GetString(entry.Value, "tier"),
            Division = GetString(entry.Value, "rank"),
            Lp = GetInt(entry.Value, "lp"),
            Wins = GetInt(entry.Value, "wins"),
            Losses = GetInt(entry.Value, "losses"),
        };
    }

    /// <summary>SoloQ prime ; Flex seulement si Solo absente ; tier non vide requis (sinon Unranked).</summary>
    private static JsonElement? PickRankedEntry(JsonElement body)
    {
        if (!body.TryGetProperty("entries", out var entries) || entries.ValueKind != JsonValueKind.Array)
            return null;
        JsonElement? soloq = null;
        JsonElement? flex = null;
        foreach (var e in entries.EnumerateArray())
        {
            var queue = GetString(e, "queueType");
            // Entries with an empty tier are skipped before the queue is checked, so an untiered
            // SoloQ entry does not hide a tiered Flex one.
            if (string.IsNullOrEmpty(GetString(e, "tier"))) continue;
            // SoloQ wins outright, so the scan stops at it; ??= keeps the first tiered Flex entry
            // and ignores later ones.
            if (queue == SoloQueue) { soloq = e; break; }
            if (queue == FlexQueue) flex ??= e;
        }
        return soloq ?? flex;
    }

    /// <summary>
    /// Rangs des participants live, indexés par puuid : les bots reçoivent un rang « bot », chaque
    /// autre puuid distinct est interrogé une fois, en parallèle.
    /// </summary>
    public static async Task<Dictionary<string, LiveRank>> FetchParticipantRanksAsync(
        IEnumerable<LiveParticipant> participants, string platform = Platform)
    {
        var ranks = new Dictionary<string, LiveRank>();
        var targets = new List<string>();
        foreach (var p in participants)
        {
            // Bots are never queried; only non-empty puuids are, and each distinct one once.
            if (p.Bot) ranks[p.Puuid] = LiveRank.BotPlayer;
            else if (!string.IsNullOrWhiteSpace(p.Puuid) && !ranks.ContainsKey(p.Puuid) && !targets.Contains(p.Puuid))
                targets.Add(p.Puuid);
        }
        // Task.WhenAll returns results in input order, so results[i] belongs to targets[i].
        var results = await Task.WhenAll(targets.Select(t => GetRankByPuuidAsync(t, platform)));
        for (int i = 0; i < targets.Count; i++)
            ranks[targets[i]] = results[i];
        return ranks;
    }

    /// <summary>
    /// Planifie la jointure composition locale ↔ participants live : résout les clés DDragon, valide
    /// l'unicité stricte du couple clé/côté, et livre les paires prêtes à attribuer.
    /// </summary>
    public static async Task<RankJoinPlan> PlanRankJoinAsync(
        LiveComposition composition, IReadOnlyList<LiveParticipant> participants,
        Func<int, Task<string?>>? championKeyResolver = null)
    {
        // An empty or null participant list short-circuits before any champion key is resolved.
        if (participants is null || participants.Count == 0)
            return new RankJoinPlan { Verdict = RankJoinVerdict.NothingToJoin };

        var resolver = championKeyResolver ?? RiotService.GetChampionName;
        var keyByChampionId = new Dictionary<int, string>();
        foreach (var championId in participants.Select(p => p.ChampionId).Distinct())
        {
            string? key;
            // Resolution is sequential, once per distinct championId, and the first failure or
            // empty key aborts the whole plan.
            try { key = await resolver(championId); }
            catch (Exception ex)
            {
                // DDragon injoignable : aucune jointure aveugle.
                return new RankJoinPlan { Verdict = RankJoinVerdict.KeysUnresolved, Diagnostic = $"DDragon indisponible pour championId {championId} : {ex.Message}" };
            }
            if (string.IsNullOrEmpty(key))
                return new RankJoinPlan { Verdict = RankJoinVerdict.KeysUnresolved, Diagnostic = $"championId {championId} non résolu en clé DDragon" };
            keyByChampionId[championId] = key;
        }

        // Unicité STRICTE du couple (clé champion, côté) des deux côtés : un doublon rend la
        // jointure ambiguë, aucun rang n'est attribué.
        var local = new Dictionary<(string Key, TeamSide Side), List<LivePlayerRow>>();
        // Unknown rows take part too, so they can only match server participants whose teamId is
        // neither 100 nor 200.
        foreach (var row in composition.Order.Concat(composition.Chaos).Concat(composition.Unknown))
        {
            var keyPair = (row.ChampionKey, row.Side);
            if (!local.TryGetValue(keyPair, out var rows))
                local[keyPair] = rows = new List<LivePlayerRow>();
            rows.Add(row);
        }
        var server = new Dictionary<(string Key, TeamSide Side), List<LiveParticipant>>();
        foreach (var p in participants)
        {
            // This lookup cannot miss: keyByChampionId was filled from the distinct championIds of
            // this same participant list, and any unresolved id has already returned.
            var keyPair = (keyByChampionId[p.ChampionId], SideFromTeamId(p.TeamId));
            if (!server.TryGetValue(keyPair, out var list))
                server[keyPair] = list = new List<LiveParticipant>();
            list.Add(p);
        }

        // FirstOrDefault on a dictionary yields a default pair whose Value is null, so a non-null
        // Value means at least one key holds two or more rows.
        var localAmbiguous = local.FirstOrDefault(kv => kv.Value.Count > 1).Value is not null;
        if (localAmbiguous)
        {
            var dup = local.First(kv => kv.Value.Count > 1);
            return new RankJoinPlan { Verdict = RankJoinVerdict.AmbiguousComposition, Diagnostic = $"{dup.Value.Count} lignes locales pour ({dup.Key.Key}, {dup.Key.Side})" };
        }
        var serverAmbiguous = server.FirstOrDefault(kv => kv.Value.Count > 1).Value is not null;
        if (serverAmbiguous)
        {
            var dup = server.First(kv => kv.Value.Count > 1);
            return new RankJoinPlan { Verdict = RankJoinVerdict.AmbiguousComposition, Diagnostic = $"{dup.Value.Count} participants serveur pour ({dup.Key.Key}, {dup.Key.Side})" };
        }
        // Equal counts plus every server key being present locally means both key sets are
        // identical, e.g. 10 local keys and 10 server keys that all match.
        if (local.Count != server.Count || !server.Keys.All(local.ContainsKey))
            return new RankJoinPlan
            {
                Verdict = RankJoinVerdict.PayloadMismatch,
                Diagnostic = $"local {local.Count} clé(s) vs serveur {server.Count} — " +
                    $"absentes en local : {string.Join(", ", server.Keys.Where(k => !local.ContainsKey(k)).Select(k => $"{k.Key}/{k.Side}"))}",
            };

        var pairs = new List<(LivePlayerRow Row, LiveParticipant Participant)>(server.Count);
        foreach (var kv in server)
            pairs.Add((local[kv.Key][0], kv.Value[0]));
        return new RankJoinPlan { Verdict = RankJoinVerdict.Ok, Pairs = pairs };
    }

    /// <summary>
    /// Applique une jointure planifiée : chaque paire reçoit le riot-ID serveur et son rang (ou
    /// « indisponible »). Aucune attribution si le verdict n'est pas Ok. Retourne le nombre de lignes servies.
    /// </summary>
    public static int ApplyRankJoin(RankJoinPlan plan, IReadOnlyDictionary<string, LiveRank> ranksByPuuid)
    {
        // On any other verdict no row is touched.
        if (plan.Verdict != RankJoinVerdict.Ok)
            return 0;
        var applied = 0;
        foreach (var (row, participant) in plan.Pairs)
        {
            row.ServerRiotId = participant.RiotId;
            // A participant whose puuid has no fetched rank still gets its server Riot ID, with
            // rank Unavailable.
            row.Rank = ranksByPuuid.TryGetValue(participant.Puuid, out var rank) ? rank : LiveRank.Unavailable;
            applied++;
        }
        return applied;
    }

    /// <summary>Message à afficher dans la grille LIVE pour un état donné.</summary>
    public static string MessageFor(LiveRanksUiState state, int? retryAfterS = null, int? resetsInS = null)
    {
        var d = Loc.I.T.Light.LiveGame.Ranks;
        return state switch
        {
            LiveRanksUiState.NotRequested   => "",
            LiveRanksUiState.Loading        => d.Loading,
            LiveRanksUiState.Ready          => "",
            LiveRanksUiState.CustomGame     => d.CustomGame,
            LiveRanksUiState.ComingSoon     => d.ComingSoon,
            LiveRanksUiState.Unavailable    =>
                retryAfterS is > 0 ? string.Format(d.RetryIn, string.Format(Loc.I.Culture, "{0} s", retryAfterS)) :
                resetsInS is > 0 ? string.Format(d.RetryIn, FormatDuration(resetsInS.Value)) :
                d.Unavailable,
            LiveRanksUiState.NotAttributable => d.NotAttributable,
            _                               => "",
        };
    }

    /// <summary>Formate une durée en secondes, minutes ou heures.</summary>
    public static string FormatDuration(int seconds)
    {
        // Integer division truncates: 3599 gives "59 min", 7199 gives "1 h". Negative values fall
        // into the seconds case.
        if (seconds < 60)
            return $"{seconds} s";
        if (seconds < 3600)
            return $"{seconds / 60} min";
        return $"{seconds / 3600} h";
    }

    /// <summary>
    /// Every failure outcome other than Disabled, such as NotFound or RateLimited, shows as
    /// Unavailable.
    /// </summary>
    public static LiveRanksUiState StateFor(LiveLookupOutcome outcome) => outcome switch
    {
        LiveLookupOutcome.InGame   => LiveRanksUiState.Ready,
        LiveLookupOutcome.NotInGame => LiveRanksUiState.CustomGame,
        LiveLookupOutcome.Disabled  => LiveRanksUiState.ComingSoon,
        _ => LiveRanksUiState.Unavailable,
    };

    /// <summary>Borne d'attente — un POST coincé ne bloque plus l'appelant (cf. <see cref="CallBudget"/>).</summary>
    private static async Task<(int Status, JsonElement? Body)> WithBudget(Task<(int Status, JsonElement? Body)> call)
    {
        // The call is not cancelled when the delay wins; it keeps running and its result is
        // dropped. A timeout reports status 0 like any other network failure.
        if (await Task.WhenAny(call, Task.Delay(CallBudget)) != call)
            return (0, null); // budget dépassé → status 0 → Network
        return await call;
    }

    // Accès JSON défensifs (wire backend — ne jamais faire confiance à la forme sans contrôle).
    private static string GetString(JsonElement el, string prop) =>
        el.ValueKind == JsonValueKind.Object && el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() ?? "" : "";

    /// <summary>
    /// Missing, non-numeric or out-of-range values read as 0; GetNullableInt returns null instead
    /// so "absent" stays distinct from zero.
    /// </summary>
    private static int GetInt(JsonElement el, string prop) =>
        el.ValueKind == JsonValueKind.Object && el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i)
            ? i : 0;

    private static long GetLong(JsonElement el, string prop) =>
        el.ValueKind == JsonValueKind.Object && el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out var l)
            ? l : 0;

    private static int? GetNullableInt(JsonElement el, string prop) =>
        el.ValueKind == JsonValueKind.Object && el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i)
            ? i : null;

    public enum RankJoinVerdict
    {
        Ok,
        NothingToJoin,
        KeysUnresolved,
        AmbiguousComposition,
        PayloadMismatch,
    }

    /// <summary>
    /// Plan de jointure : verdict + paires (ligne locale, participant serveur).
    /// </summary>
    public class RankJoinPlan
    {
        public RankJoinVerdict Verdict { get; init; }
        public List<(LivePlayerRow Row, LiveParticipant Participant)> Pairs { get; init; } = new();
        public string Diagnostic { get; init; } = string.Empty;
    }
}
