/*
 * Fetches League of Legends data and turns the JSON into the models the analysis pages use. Data
 * Dragon supplies the latest version string and the champion list, and WyrmBackendService.Instance
 * supplies match history and match details. Every backend method returns an empty list or null
 * when that instance is null. Match summaries are loaded one page at a time through PaginateAsync,
 * which calls ParseSummary for each match. GetMatchAsync builds a full PostGameMatch and numbers
 * participants by their order in the array, and BuildMacroEvents relies on that numbering to
 * resolve killer ids. The static HttpClient and the lazily filled champion cache are shared by all
 * calls.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.Json;
using System.Collections.Generic;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// All state is static, so every caller in the process shares the same HTTP client, champion
    /// cache and platform id.
    /// </summary>
    public static class RiotService
    {
        /// <summary>
        /// A single client is reused for every Data Dragon request, and the header set in the
        /// static constructor goes out with each of them.
        /// </summary>
        private static readonly HttpClient _http;
        /// <summary>
        /// Platform id passed to every backend call in this class.
        /// </summary>
        private const string Platform = "euw1";
        /// <summary>
        /// Parsed champion.json, kept for the life of the process once GetChampionName first fills
        /// it; later calls reuse it and fetch no newer version.
        /// </summary>
        private static JsonDocument? _championCache;
        /// <summary>
        /// Set once in the static constructor with Kind Utc, the same frame PaginateAsync uses when
        /// it compares game dates against its cutoff.
        /// </summary>
        public static readonly DateTime SeasonStart;

        static RiotService()
        {
            // Built before the header is added, because the next line writes to this client's
            // default headers.
            _http = new HttpClient();
            SeasonStart = new DateTime(2026, 4, 29, 0, 0, 0, DateTimeKind.Utc);
            // Every request then carries this user-agent string, since it is set on the default
            // headers rather than on a single request.
            _http.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0");
        }

        /// <summary>
        /// Returns the first entry of the versions array, or an empty string if that entry is JSON
        /// null. Nothing is cached, so each caller pays for one HTTP round trip.
        /// </summary>
        private static async Task<string> GetVersion()
        {
            string json = await _http.GetStringAsync("https://ddragon.leagueoflegends.com/api/versions.json");
            using JsonDocument doc = JsonDocument.Parse(json);
            // Indexing [0] throws if the root is not an array or is empty; the document is
            // disposed when the method returns, so only the copied string leaves it.
            return doc.RootElement[0].GetString() ?? string.Empty;
        }

        /// <summary>
        /// Maps a numeric champion id to the champion's Data Dragon id string by a linear scan of
        /// the cached list, and returns an empty string when nothing matches.
        /// </summary>
        public static async Task<string> GetChampionName(int championId)
        {
            // Only the first call downloads the list. Concurrent first calls can each download it,
            // and the last assignment wins.
            if (_championCache is null)
            {
                string version = await GetVersion();
                // The list is requested in the fr_FR locale for the latest version.
                string url = $"https://ddragon.leagueoflegends.com/cdn/{version}/data/fr_FR/champion.json";
                string json = await _http.GetStringAsync(url);
                _championCache = JsonDocument.Parse(json);
            }

            // Walks every champion entry under "data", where each property value holds both the
            // numeric "key" and the "id" name.
            foreach (JsonProperty prop in _championCache.RootElement
                                                        .GetProperty("data")
                                                        .EnumerateObject())
            {
                // The key is stored as a string, so the id is compared as text: championId 7
                // matches only an entry whose "key" is exactly "7".
                if (prop.Value.GetProperty("key").GetString() == championId.ToString())
                    return prop.Value.GetProperty("id").GetString() ?? string.Empty;
            }

            // Reached when no entry's key matches, including for zero or negative ids.
            return string.Empty;
        }

        /// <summary>
        /// Champion ids in the free rotation, or an empty list if no backend instance exists.
        /// </summary>
        public static async Task<List<int>> GetFreeRotationIds()
        {
            if (WyrmBackendService.Instance == null)
                return new List<int>();
            return await WyrmBackendService.Instance.GetFreeRotationIdsAsync(Platform);
        }

        // ===== API Wyrm Backend — historique de matchs =====

        public static async Task<string?> GetPuuidAsync(string riotIdGameName)
        {
            // Resolves a Riot ID to a puuid through the backend, or returns null when there is no
            // backend instance.
            if (WyrmBackendService.Instance == null)
                return null;
            return await WyrmBackendService.Instance.GetPuuidAsync(riotIdGameName, Platform);
        }

        /// <summary>
        /// Returns up to count match ids for a puuid, starting at offset 0 in the backend's list.
        /// </summary>
        public static async Task<List<string>> GetMatchHistoryAsync(string puuid, int count = 10)
        {
            if (WyrmBackendService.Instance == null)
                return new List<string>();
            return await WyrmBackendService.Instance.GetMatchIdsByPuuidAsync(puuid, Platform, count, 0);
        }

        /// <summary>
        /// Same as GetMatchHistoryAsync but keyed by the Riot ID string instead of a puuid; the
        /// backend does the lookup.
        /// </summary>
        public static async Task<List<string>> GetMatchHistoryByRiotIdAsync(string riotIdGameName, int count = 10)
        {
            if (WyrmBackendService.Instance == null)
                return new List<string>();
            return await WyrmBackendService.Instance.GetMatchIdsAsync(riotIdGameName, Platform, count, 0);
        }

        /// <summary>
        /// Récupère le getPuuidAsync d'un Riot ID et sa liste de match IDs en un seul appel HTTP.
        /// Préférer cette méthode à GetPuuidAsync + GetMatchHistoryAsync pour éviter les appels doublés.
        /// </summary>
        public static async Task<(string? puuid, List<string> matchIds)> GetHistoryByRiotIdAsync(
            string riotIdGameName, int count = 10)
        {
            // Without a backend instance the result is a null puuid and an empty list, the same
            // shape as every other failure in this method.
            if (WyrmBackendService.Instance == null)
                return (null, new List<string>());

            // Expects "GameName#TAG". "Name#EUW" gives two parts; "Name" or "A#B#C" gives a
            // different count and the method returns empty.
            string[] parts = riotIdGameName.Split('#');
            if (parts.Length != 2)
                return (null, new List<string>());

            // Name and tag go to the backend separately. One response carries both the puuid and
            // the match list.
            JsonElement? result = await WyrmBackendService.Instance.GetMatchesRawAsync(
                parts[0], parts[1], Platform, count, 0);

            if (result is null)
                return (null, new List<string>());

            // A response without "puuid" still returns its match ids, with a null puuid.
            string? puuid = result.Value.TryGetProperty("puuid", out JsonElement puuidEl)
                ? puuidEl.GetString()
                : null;

            List<string> matchIds = new List<string>();
            // Match ids are optional in the response; a missing "matches" array yields an empty
            // list.
            if (result.Value.TryGetProperty("matches", out JsonElement matchesArr))
            {
                foreach (JsonElement matchEl in matchesArr.EnumerateArray())
                {
                    // Entries without "matchId" are skipped rather than failing the whole list.
                    if (matchEl.TryGetProperty("matchId", out JsonElement idEl))
                    {
                        string? id = idEl.GetString();
                        // Null and empty strings are both dropped, so every id in the result has
                        // at least one character.
                        if (id is { Length: > 0 })
                            matchIds.Add(id);
                    }
                }
            }

            return (puuid, matchIds);
        }

        // ===== Résumé de match pour la page Analysis =====

        public class MatchSummary
        {
            /// <summary>
            /// The model for one row of match history, filled only by ParseSummary. Fields absent
            /// from the JSON keep these defaults: empty strings, zeros and an empty item list.
            /// </summary>
            public string MatchId { get; set; } = "";
            public string ChampionName { get; set; } = "";
            public string IconUrl { get; set; } = "";
            public string QueueName { get; set; } = "";
            public int QueueId { get; set; }
            public int Kills { get; set; }
            public int Deaths { get; set; }
            public int Assists { get; set; }
            public int CS { get; set; }
            public int Duration { get; set; }
            public bool Win { get; set; }
            public DateTime GameDate { get; set; }
            public string Position { get; set; } = "";
            public int TrinketId { get; set; }
            public int TeamKills { get; set; }
            public int VisionScore { get; set; }
            public int GoldEarned { get; set; }
            public int Summoner1Id { get; set; }
            public int Summoner2Id { get; set; }
            public int KeystoneId { get; set; }
            public List<int> ItemIds { get; set; } = new();
            /// <summary>
            /// With no deaths the ratio is just kills plus assists: 5/0/3 gives 8. Otherwise 5/2/3
            /// gives (5+3)/2 = 4.0.
            /// </summary>
            public double KDA => Deaths == 0 ? Kills + Assists : (double)(Kills + Assists) / Deaths;
            /// <summary>
            /// Share of team kills the player took part in, from 0 upward: 5 kills and 3 assists on
            /// a team with 20 kills gives 0.4. It is 0 when TeamKills is 0 or missing.
            /// </summary>
            public double KillParticipation => TeamKills > 0 ? (double)(Kills + Assists) / TeamKills : 0;
            public string DdragonVersion { get; set; } = "";
        }

        /// <summary>
        /// Builds a MatchSummary from one backend match object. Each missing field falls back to a
        /// default, but a field that is present with the wrong JSON type makes GetInt32, GetString
        /// or GetBoolean throw.
        /// </summary>
        private static MatchSummary ParseSummary(JsonElement m, string version)
        {
            // Win is true only when "win" exists and is boolean true; a missing flag counts as a
            // loss.
            MatchSummary summary = new MatchSummary
            {
                MatchId    = m.TryGetProperty("matchId",      out JsonElement mid) ? mid.GetString() ?? "" : "",
                ChampionName = m.TryGetProperty("championName", out JsonElement cn)  ? cn.GetString()  ?? "" : "",
                QueueName    = m.TryGetProperty("queueName",    out JsonElement qn)  ? qn.GetString()  ?? "" : "",
                QueueId   = m.TryGetProperty("queueId",    out JsonElement qi) ? qi.GetInt32()   : 0,
                Kills     = m.TryGetProperty("kills",      out JsonElement k)  ? k.GetInt32()    : 0,
                Deaths    = m.TryGetProperty("deaths",     out JsonElement d)  ? d.GetInt32()    : 0,
                Assists   = m.TryGetProperty("assists",    out JsonElement a)  ? a.GetInt32()    : 0,
                CS        = m.TryGetProperty("cs",         out JsonElement cs) ? cs.GetInt32()   : 0,
                Duration  = m.TryGetProperty("duration",   out JsonElement dr) ? dr.GetInt32()   : 0,
                Win          = m.TryGetProperty("win",          out JsonElement w)   && w.GetBoolean(),
                Position     = m.TryGetProperty("position",     out JsonElement pos) ? pos.GetString() ?? "" : "",
                TeamKills    = m.TryGetProperty("teamKills",    out JsonElement tk)  ? tk.GetInt32()  : 0,
                VisionScore  = m.TryGetProperty("visionScore",  out JsonElement vs)  ? vs.GetInt32()  : 0,
                GoldEarned   = m.TryGetProperty("goldEarned",   out JsonElement ge)  ? ge.GetInt32()  : 0,
                Summoner1Id  = m.TryGetProperty("summoner1Id",  out JsonElement s1)  ? s1.GetInt32()  : 0,
                Summoner2Id  = m.TryGetProperty("summoner2Id",  out JsonElement s2)  ? s2.GetInt32()  : 0,
                KeystoneId   = m.TryGetProperty("keystoneId",   out JsonElement ki)  ? ki.GetInt32()  : 0,
            };

            // gameCreation holds Unix milliseconds and is converted to local time. When it is
            // absent or not an integer, GameDate keeps DateTime's default value, which falls
            // before any season cutoff PaginateAsync applies.
            if (m.TryGetProperty("gameCreation", out JsonElement gc) && gc.TryGetInt64(out long ms))
                summary.GameDate = DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime;

            // Only positive integers are kept, so zero entries in the item array, which the code
            // treats as empty slots, and non-numeric entries never reach ItemIds.
            if (m.TryGetProperty("items", out JsonElement itemsArr) && itemsArr.ValueKind == JsonValueKind.Array)
                foreach (JsonElement item in itemsArr.EnumerateArray())
                    if (item.TryGetInt32(out int itemId) && itemId > 0)
                        summary.ItemIds.Add(itemId);

            // A trinket of 0 or below leaves TrinketId at 0.
            if (m.TryGetProperty("trinket", out JsonElement trinketEl) && trinketEl.TryGetInt32(out int trinket) && trinket > 0)
                summary.TrinketId = trinket;

            // The icon URL is built from the champion name as given, so an empty name still yields
            // a URL, one with an empty file name.
            summary.IconUrl = $"https://ddragon.leagueoflegends.com/cdn/{version}/img/champion/{summary.ChampionName}.png";
            summary.DdragonVersion = version;
            return summary;
        }

        /// <summary>
        /// Collects summaries across pages of 20 matches, asking fetchPage for each start offset.
        /// With a seasonStart it collects every match up to the first one older than the cutoff and
        /// ignores desiredCount. Without one it stops once desiredCount summaries are collected.
        /// The page size of 20 assumed here matches the size both callers request.
        /// </summary>
        internal static async Task<List<MatchSummary>> PaginateAsync(
            Func<int, Task<JsonElement?>> fetchPage,
            string version,
            int desiredCount,
            DateTime? seasonStart)
        {
            List<MatchSummary> result = new List<MatchSummary>();
            // Offset of the next page to request: 0, 20, 40 and so on.
            int start = 0;

            // Offsets 0 to 200 in steps of 20 allow at most 11 fetches, so at most 220 matches are
            // read, whatever desiredCount or seasonStart asks for.
            while (start <= 200)
            {
                JsonElement? data = await fetchPage(start);
                // A null page, whether from a failed fetch or from the Riot ID loader having no
                // puuid, ends pagination with what has been collected so far.
                if (data is null)
                    break;

                // A page without "matches" also ends the loop. A "matches" value that is not an
                // array would throw in EnumerateArray instead.
                if (!data.Value.TryGetProperty("matches", out JsonElement matches))
                    break;

                int pageCount = 0;
                foreach (JsonElement m in matches.EnumerateArray())
                {
                    pageCount++;
                    MatchSummary summary = ParseSummary(m, version);

                    // Assumes matches arrive newest first: the first match older than the cutoff
                    // ends the whole load, so later in-season matches on the same page are never
                    // read.
                    if (seasonStart.HasValue && summary.GameDate.ToUniversalTime() < seasonStart.Value)
                        return result; // all subsequent pages are older

                    result.Add(summary);

                    // This count check only applies without a season filter, so with desiredCount
                    // 10 a 20-match page is cut after its tenth summary.
                    if (!seasonStart.HasValue && result.Count >= desiredCount)
                        return result;
                }

                // Fewer than 20 matches returned — no more pages
                if (pageCount < 20)
                    break;

                start += 20; // next page
            }

            return result;
        }

        /// <summary>
        /// Loads summaries for a "GameName#TAG" Riot ID. It also returns the puuid the backend
        /// reports on the first page, or null if none came back.
        /// </summary>
        public static async Task<(string? puuid, List<MatchSummary> matches)> LoadSummariesByRiotIdAsync(
            string riotIdGameName, int desiredCount = 10, DateTime? seasonStart = null)
        {
            if (WyrmBackendService.Instance == null)
                return (null, new List<MatchSummary>());

            string[] parts = riotIdGameName.Split('#');
            // Same single '#' rule as GetHistoryByRiotIdAsync; any other shape gives a null puuid
            // and no matches.
            if (parts.Length != 2)
                return (null, new List<MatchSummary>());

            // The version is fetched once and shared by every summary's icon URL and
            // DdragonVersion.
            string version = await GetVersion();
            // Filled inside the page callback below, read by later pages, and returned to the
            // caller, so the callback must run for page 0 before any later page needs it.
            string? puuid = null;

            List<MatchSummary> matches = await PaginateAsync(async start =>
            {
                // Only the first page can be fetched by Riot ID, because that response is where
                // the puuid comes from.
                if (start == 0)
                {
                    JsonElement? r = await WyrmBackendService.Instance!.GetMatchesRawAsync(
                        parts[0], parts[1], Platform, 20, start);
                    // The null-forgiving operator on Instance is sound because the method returned
                    // earlier when it was null.
                    if (r.HasValue && r.Value.TryGetProperty("puuid", out JsonElement pEl))
                        puuid = pEl.GetString();
                    return r;
                }
                // Without a puuid from page 0, later pages cannot be requested, so returning null
                // makes PaginateAsync stop.
                if (string.IsNullOrEmpty(puuid))
                    return null;
                return await WyrmBackendService.Instance!.GetMatchesByPuuidAsync(
                    puuid, Platform, 20, start);
            }, version, desiredCount, seasonStart);

            return (puuid, matches);
        }

        /// <summary>
        /// Same pagination as the Riot ID loader, but every page, including the first, is requested
        /// by puuid.
        /// </summary>
        public static async Task<List<MatchSummary>> LoadSummariesByPuuidAsync(
            string puuid, int desiredCount = 10, DateTime? seasonStart = null)
        {
            if (WyrmBackendService.Instance == null)
                return new List<MatchSummary>();

            string version = await GetVersion();
            return await PaginateAsync(start =>
                WyrmBackendService.Instance!.GetMatchesByPuuidAsync(puuid, Platform, 20, start),
                version, desiredCount, seasonStart);
        }

        /// <summary>
        /// Asks for one match id and returns it, or null when the history is empty or no backend
        /// instance exists.
        /// </summary>
        public static async Task<string?> GetLastMatchIdAsync(string puuid)
        {
            List<string> matches = await GetMatchHistoryAsync(puuid, 1);
            return matches.FirstOrDefault();
        }

        // ===== Post-Game Analysis =====

        public class PostGameMatch
        {
            /// <summary>
            /// The full post-game model filled by GetMatchAsync. When the detail lacks
            /// participants, only the header fields are set and the lists stay empty.
            /// </summary>
            public string MatchId { get; set; } = "";
            public string GameMode { get; set; } = "";
            /// <summary>
            /// Nullable so that a missing queue id stays null instead of looking like queue 0;
            /// GameMode holds the same number as text.
            /// </summary>
            public int? QueueId { get; set; }
            public int GameDuration { get; set; }
            public DateTime GameDate { get; set; }
            public List<PostGameParticipant> AllParticipants { get; set; } = new();
            /// <summary>
            /// The participant whose puuid matched the one passed to GetMatchAsync, or null if none
            /// did.
            /// </summary>
            public PostGameParticipant? LocalPlayer { get; set; }
            public List<PostGameTeam> Teams { get; set; } = new();
            public List<PostGameEvent> KeyEvents { get; set; } = new();
            /// <summary>
            /// Copied from LocalPlayer, so it stays false when no local player was found.
            /// </summary>
            public bool Win { get; set; }
            public List<TimelineFrame> Timeline { get; set; } = new();
            public List<TimelineKill> Kills { get; set; } = new();
            public List<TimelineWard> Wards { get; set; } = new();
            public string DdragonVersion { get; set; } = "";
            /// <summary>
            /// Team ids are compared as strings such as "100", the form GetMatchAsync stores them
            /// in.
            /// </summary>
            public int TeamKills(string teamId) => AllParticipants.Where(p => p.TeamId == teamId).Sum(p => p.Kills);
            /// <summary>
            /// Same ratio as MatchSummary.KillParticipation, but the team total is summed from the
            /// participants instead of read from the match.
            /// </summary>
            public double KillParticipation(PostGameParticipant p)
            {
                int tk = TeamKills(p.TeamId);
                return tk > 0 ? (double)(p.Kills + p.Assists) / tk : 0;
            }
            /// <summary>
            /// First team with that id, or null when the teams array was missing.
            /// </summary>
            public PostGameTeam? Team(string teamId) => Teams.FirstOrDefault(t => t.TeamId == teamId);
        }

        // ===== Timeline Types =====

        public class TimelineFrame
        {
            /// <summary>
            /// Timestamp of this frame, copied from the "ts" value.
            /// </summary>
            public int Ts { get; set; }
            /// <summary>
            /// Two-slot team arrays and ten-slot player arrays. ReadIntArray fills them from the
            /// front, and any slot with no source value stays 0.
            /// </summary>
            public int[] TeamGold { get; set; } = new int[2];
            public int[] TeamXp { get; set; } = new int[2];
            public int[] TeamCs { get; set; } = new int[2];
            public int[] PlayerGold { get; set; } = new int[10];
            public int[] PlayerLevel { get; set; } = new int[10];
            public int[] PlayerXp { get; set; } = new int[10];
            public int[] PlayerCs { get; set; } = new int[10];
        }

        public class TimelineKill
        {
            /// <summary>
            /// Kill timestamp, copied from the "ts" value.
            /// </summary>
            public int Ts { get; set; }
            /// <summary>
            /// Killer, victim and assisting ids are raw integers from the kill entry and are not
            /// resolved to participants here.
            /// </summary>
            public int KillerId { get; set; }
            public int VictimId { get; set; }
            /// <summary>
            /// X and Y stay 0 when the kill entry has no position object or lacks a coordinate.
            /// </summary>
            public double X { get; set; }
            public double Y { get; set; }
            public int TeamId { get; set; }
            public List<int> AssistingIds { get; set; } = new();
        }

        public class TimelineWard
        {
            /// <summary>
            /// Ward event timestamp, copied from the "ts" value.
            /// </summary>
            public int Ts { get; set; }
            public int CreatorId { get; set; }
            public int TeamId { get; set; }
            /// <summary>
            /// Nullable, unlike TimelineKill's coordinates, so a ward with no position, or a
            /// position missing an axis, keeps null for that axis.
            /// </summary>
            public double? X { get; set; }
            public double? Y { get; set; }
            /// <summary>
            /// Ward type and action are copied as raw strings, empty when absent.
            /// </summary>
            public string WardType { get; set; } = "";
            public string Action { get; set; } = "";
        }

        public class ItemPurchaseEvent
        {
            /// <summary>
            /// Timestamp of the purchase event, copied from the "ts" value.
            /// </summary>
            public int Ts { get; set; }
            /// <summary>
            /// Event type copied as a raw string; GetMatchAsync leaves it empty when the event has
            /// none.
            /// </summary>
            public string Type { get; set; } = "";
            public int ItemId { get; set; }
        }

        public class PostGameParticipant
        {
            /// <summary>
            /// Filled from "riotIdGameName" rather than a summoner name field.
            /// </summary>
            public string SummonerName { get; set; } = "";
            public string ChampionName { get; set; } = "";
            public int Summoner1Id { get; set; }
            public int Summoner2Id { get; set; }
            public int Kills { get; set; }
            public int Deaths { get; set; }
            public int Assists { get; set; }
            public int CS { get; set; }
            public int Gold { get; set; }
            public int VisionScore { get; set; }
            public int TotalDamage { get; set; }
            public int TotalDamageTaken { get; set; }
            public string IconUrl { get; set; } = "";
            public List<int> ItemIds { get; set; } = new();
            /// <summary>
            /// Team id as a string such as "100", matched by PostGameMatch.TeamKills and Team.
            /// </summary>
            public string TeamId { get; set; } = "";
            public string TeamPosition { get; set; } = "";
            public int TurretKills { get; set; }
            public int WardsPlaced { get; set; }
            public int WardsKilled { get; set; }
            /// <summary>
            /// Same rule as MatchSummary.KDA: 0 deaths gives kills plus assists, otherwise (K+A)/D.
            /// </summary>
            public double KDA => Deaths == 0 ? Kills + Assists : (double)(Kills + Assists) / Deaths;
            public bool Win { get; set; }
            public int TrinketId { get; set; }
            public List<ItemPurchaseEvent> ItemEvents { get; set; } = new();

            // Riot-specific combat metrics
            public double CSPerMin { get; set; }
            /// <summary>
            /// These per-minute rates are computed in GetMatchAsync by dividing by game minutes,
            /// with a floor of one minute when the duration is 0 or missing.
            /// </summary>
            public double GoldPerMin { get; set; }
            public double VisionPerMin { get; set; }
            public int DamageToObjectives { get; set; }
            public int HealingDone { get; set; }
            /// <summary>
            /// Read from the "healOnTeammates" field of the match detail.
            /// </summary>
            public int ShieldingDone { get; set; }
            public int TimeCcOthers { get; set; }
            public int TimeSpentDead { get; set; }
            public int DoubleKills { get; set; }
            public int TripleKills { get; set; }
            public int QuadraKills { get; set; }
            public int PentaKills { get; set; }
            public int LongestTimeSpentLiving { get; set; }
            /// <summary>
            /// One-based position in the participants array; BuildMacroEvents numbers participants
            /// the same way to resolve killerId.
            /// </summary>
            public int ParticipantId { get; set; }
        }

        public class PostGameTeam
        {
            /// <summary>
            /// Stored as the decimal text of the team's numeric id.
            /// </summary>
            public string TeamId { get; set; } = "";
            /// <summary>
            /// Only positive ban ids are kept, so zero entries never appear here.
            /// </summary>
            public List<int> Bans { get; set; } = new();
            /// <summary>
            /// Drake names as given, with null or empty entries dropped.
            /// </summary>
            public List<string> Drakes { get; set; } = new();
            public bool Win { get; set; }
            /// <summary>
            /// Objective counts stay 0 when the team has no "objectives" object or lacks a key.
            /// </summary>
            public int BaronKills { get; set; }
            public int DragonKills { get; set; }
            public int HeraldKills { get; set; }
            public int TowerKills { get; set; }
            public int InhibitorKills { get; set; }
            public int VoidgrubKills { get; set; }
        }

        public class PostGameEvent
        {
            /// <summary>
            /// One of "BUILDING", "OBJECTIVE" or "END" when built by BuildMacroEvents.
            /// </summary>
            public string Type { get; set; } = "";
            public int TimestampMs { get; set; }
            /// <summary>
            /// Minutes and seconds from milliseconds: 754000 gives 12 and 34, shown as "12:34". D2
            /// is only a minimum width, so 100 minutes or more prints three digits.
            /// </summary>
            public string TimeFormatted => $"{TimestampMs / 60000:D2}:{(TimestampMs % 60000) / 1000:D2}";
            public string Description { get; set; } = "";
            /// <summary>
            /// Default icon string; BuildMacroEvents always overrides it.
            /// </summary>
            public string Icon { get; set; } = "📌";
        }

        /// <summary>
        /// Builds a PostGameMatch from the backend's match detail. It returns null when the
        /// instance is missing, when the detail is null, or when anything throws while fetching or
        /// reading the JSON, so one badly typed field discards the whole match.
        /// </summary>
        public static async Task<PostGameMatch?> GetMatchAsync(string matchId, string puuid)
        {
            if (WyrmBackendService.Instance == null)
                return null;

            try
            {
                JsonElement? detail = await WyrmBackendService.Instance.GetMatchDetailAsync(matchId, Platform);
                if (detail is null)
                    return null;

                JsonElement root = detail.Value;
                int duration = root.TryGetProperty("gameDuration", out JsonElement durEl) ? durEl.GetInt32() : 0;
                // Duration is in seconds and becomes minutes: 1800 gives 30.0, and 240 CS then
                // gives 8.0 CS per minute. A zero or missing duration uses 1.0 to avoid dividing
                // by zero, so the rates equal the raw totals.
                double minutes = duration > 0 ? duration / 60.0 : 1.0;
                int? queueId = root.TryGetProperty("queueId", out JsonElement queueEl) ? queueEl.GetInt32() : null;
                long creation = root.TryGetProperty("gameCreation", out JsonElement creationEl) ? creationEl.GetInt64() : 0;

                PostGameMatch match = new PostGameMatch
                {
                    MatchId      = matchId,
                    GameMode     = queueId?.ToString() ?? "",
                    QueueId      = queueId,
                    GameDuration = duration,
                    GameDate     = creation > 0 ? DateTimeOffset.FromUnixTimeMilliseconds(creation).LocalDateTime : DateTime.Now,
                };

                // Without participants the match is returned before the version is fetched, so
                // DdragonVersion stays empty.
                if (!root.TryGetProperty("participants", out JsonElement participantsArr))
                    return match;

                // Fetched here, after the early return, so a detail without participants costs no
                // Data Dragon request.
                string version = await GetVersion();
                match.DdragonVersion = version;

                // Counter for one-based participant ids assigned in array order.
                int participantId = 0;
                foreach (JsonElement pEl in participantsArr.EnumerateArray())
                {
                    PostGameParticipant participant = new PostGameParticipant
                    {
                        SummonerName       = pEl.TryGetProperty("riotIdGameName",   out JsonElement rn)  ? rn.GetString() ?? "" : "",
                        ChampionName       = pEl.TryGetProperty("championName",     out JsonElement cn)  ? cn.GetString() ?? "" : "",
                        Summoner1Id        = pEl.TryGetProperty("summoner1Id",      out JsonElement s1)  ? s1.GetInt32()  : 0,
                        Summoner2Id        = pEl.TryGetProperty("summoner2Id",      out JsonElement s2)  ? s2.GetInt32()  : 0,
                        Kills              = pEl.TryGetProperty("kills",            out JsonElement k)   ? k.GetInt32()   : 0,
                        Deaths             = pEl.TryGetProperty("deaths",           out JsonElement d)   ? d.GetInt32()   : 0,
                        Assists            = pEl.TryGetProperty("assists",          out JsonElement a)   ? a.GetInt32()   : 0,
                        CS                 = pEl.TryGetProperty("cs",               out JsonElement cs)  ? cs.GetInt32()  : 0,
                        Gold               = pEl.TryGetProperty("goldEarned",       out JsonElement ge)  ? ge.GetInt32()  : 0,
                        VisionScore        = pEl.TryGetProperty("visionScore",      out JsonElement vs)  ? vs.GetInt32()  : 0,
                        TotalDamage        = pEl.TryGetProperty("damageDealt",      out JsonElement dd)  ? dd.GetInt32()  : 0,
                        TotalDamageTaken   = pEl.TryGetProperty("damageTaken",      out JsonElement dt)  ? dt.GetInt32()  : 0,
                        WardsPlaced        = pEl.TryGetProperty("wardsPlaced",      out JsonElement wp)  ? wp.GetInt32()  : 0,
                        WardsKilled        = pEl.TryGetProperty("wardsKilled",      out JsonElement wk)  ? wk.GetInt32()  : 0,
                        Win                = pEl.TryGetProperty("win",              out JsonElement w)   && w.GetBoolean(),
                        TeamId             = pEl.TryGetProperty("teamId",           out JsonElement tid) ? tid.GetInt32().ToString() : "",
                        TeamPosition       = pEl.TryGetProperty("teamPosition",     out JsonElement tp)  ? tp.GetString() ?? "" : "",
                        DamageToObjectives = pEl.TryGetProperty("damageObjectives", out JsonElement dob) ? dob.GetInt32() : 0,
                        HealingDone        = pEl.TryGetProperty("totalHeal",        out JsonElement th)  ? th.GetInt32()  : 0,
                        ShieldingDone      = pEl.TryGetProperty("healOnTeammates",  out JsonElement ht)  ? ht.GetInt32()  : 0,
                        TimeCcOthers       = pEl.TryGetProperty("timeCcOthers",     out JsonElement cc)  ? cc.GetInt32()  : 0,
                        DoubleKills        = pEl.TryGetProperty("doubleKills",      out JsonElement dk)  ? dk.GetInt32()  : 0,
                        TripleKills        = pEl.TryGetProperty("tripleKills",      out JsonElement tk3) ? tk3.GetInt32() : 0,
                        QuadraKills        = pEl.TryGetProperty("quadraKills",      out JsonElement qk)  ? qk.GetInt32()  : 0,
                        PentaKills         = pEl.TryGetProperty("pentaKills",       out JsonElement pk)  ? pk.GetInt32()  : 0,
                        LongestTimeSpentLiving = pEl.TryGetProperty("longestLife",  out JsonElement ll)  ? ll.GetInt32()  : 0,
                    };

                    // Pre-increment makes the first participant 1, the second 2, and so on,
                    // matching the i + 1 numbering in BuildMacroEvents.
                    participant.ParticipantId = ++participantId;
                    participant.CSPerMin = participant.CS / minutes;
                    participant.GoldPerMin = participant.Gold / minutes;
                    participant.VisionPerMin = participant.VisionScore / minutes;

                    // Unlike ParseSummary, items are read with GetInt32, so a non-integer entry
                    // throws and the catch below turns the whole match into null. Zero entries are
                    // skipped.
                    if (pEl.TryGetProperty("items", out JsonElement itemsArr))
                        foreach (JsonElement item in itemsArr.EnumerateArray())
                        {
                            int itemId = item.GetInt32();
                            if (itemId > 0)
                                participant.ItemIds.Add(itemId);
                        }

                    // A trinket of 0 or below leaves TrinketId at 0.
                    if (pEl.TryGetProperty("trinket", out JsonElement trinketEl))
                    {
                        int trinket = trinketEl.GetInt32();
                        if (trinket > 0)
                            participant.TrinketId = trinket;
                    }

                    // Purchase events are kept in their JSON order, and each missing field gets a
                    // default value.
                    if (pEl.TryGetProperty("itemEvents", out JsonElement itemEventsArr) && itemEventsArr.ValueKind == JsonValueKind.Array)
                        foreach (JsonElement ie in itemEventsArr.EnumerateArray())
                        {
                            participant.ItemEvents.Add(new ItemPurchaseEvent
                            {
                                Ts     = ie.TryGetProperty("ts",     out JsonElement ieTs)   ? ieTs.GetInt32()   : 0,
                                ItemId = ie.TryGetProperty("itemId", out JsonElement ieId)   ? ieId.GetInt32()   : 0,
                                Type   = ie.TryGetProperty("type",   out JsonElement ieType) ? ieType.GetString() ?? "" : "",
                            });
                        }

                    participant.IconUrl = $"https://ddragon.leagueoflegends.com/cdn/{version}/img/champion/{participant.ChampionName}.png";

                    // The local player is found by puuid. If two entries matched, the later one
                    // would win; if none do, LocalPlayer stays null and Win stays false.
                    if (pEl.TryGetProperty("puuid", out JsonElement puuidEl) && puuidEl.GetString() == puuid)
                    {
                        match.LocalPlayer = participant;
                        match.Win = participant.Win;
                    }

                    match.AllParticipants.Add(participant);
                }

                // Teams are optional; without them PostGameMatch.Team returns null for every id.
                if (root.TryGetProperty("teams", out JsonElement teamsArr))
                {
                    foreach (JsonElement tEl in teamsArr.EnumerateArray())
                    {
                        PostGameTeam team = new PostGameTeam
                        {
                            TeamId = tEl.TryGetProperty("teamId", out JsonElement teamIdEl) ? teamIdEl.GetInt32().ToString() : "",
                            Win    = tEl.TryGetProperty("win",    out JsonElement teamWinEl) && teamWinEl.GetBoolean(),
                        };

                        // Zero entries in the ban array are skipped.
                        if (tEl.TryGetProperty("bans", out JsonElement bansArr))
                            foreach (JsonElement ban in bansArr.EnumerateArray())
                            {
                                int banId = ban.GetInt32();
                                if (banId > 0)
                                    team.Bans.Add(banId);
                            }

                        if (tEl.TryGetProperty("drakes", out JsonElement drakesArr))
                            foreach (JsonElement drake in drakesArr.EnumerateArray())
                            {
                                string? drakeName = drake.GetString();
                                if (!string.IsNullOrEmpty(drakeName))
                                    team.Drakes.Add(drakeName);
                            }

                        // Missing objective keys default to 0.
                        if (tEl.TryGetProperty("objectives", out JsonElement obj))
                        {
                            team.BaronKills     = obj.TryGetProperty("baron",     out JsonElement ob) ? ob.GetInt32() : 0;
                            team.DragonKills    = obj.TryGetProperty("dragon",    out JsonElement od) ? od.GetInt32() : 0;
                            team.HeraldKills    = obj.TryGetProperty("herald",    out JsonElement oh) ? oh.GetInt32() : 0;
                            team.TowerKills     = obj.TryGetProperty("tower",     out JsonElement ot) ? ot.GetInt32() : 0;
                            team.InhibitorKills = obj.TryGetProperty("inhibitor", out JsonElement oi) ? oi.GetInt32() : 0;
                            team.VoidgrubKills  = obj.TryGetProperty("voidgrub",  out JsonElement ov) ? ov.GetInt32() : 0;
                        }

                        match.Teams.Add(team);
                    }
                }

                // Each frame's arrays are copied into fixed-size buffers, so extra values are
                // ignored and missing ones stay 0.
                if (root.TryGetProperty("timeline", out JsonElement timelineArr) && timelineArr.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement fEl in timelineArr.EnumerateArray())
                    {
                        TimelineFrame frame = new TimelineFrame
                        {
                            Ts = fEl.TryGetProperty("ts", out JsonElement fTs) ? fTs.GetInt32() : 0
                        };
                        ReadIntArray(fEl, "teamGold", frame.TeamGold);
                        ReadIntArray(fEl, "teamXp", frame.TeamXp);
                        ReadIntArray(fEl, "teamCs", frame.TeamCs);
                        ReadIntArray(fEl, "playerGold", frame.PlayerGold);
                        ReadIntArray(fEl, "playerLevel", frame.PlayerLevel);
                        ReadIntArray(fEl, "playerXp", frame.PlayerXp);
                        ReadIntArray(fEl, "playerCs", frame.PlayerCs);
                        match.Timeline.Add(frame);
                    }
                }

                // Kill entries are copied as they come; ids are not checked against the
                // participant list.
                if (root.TryGetProperty("kills", out JsonElement killsArr) && killsArr.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement kEl in killsArr.EnumerateArray())
                    {
                        TimelineKill kill = new TimelineKill
                        {
                            Ts       = kEl.TryGetProperty("ts",       out JsonElement kTs)     ? kTs.GetInt32()     : 0,
                            KillerId = kEl.TryGetProperty("killerId", out JsonElement kKiller) ? kKiller.GetInt32() : 0,
                            VictimId = kEl.TryGetProperty("victimId", out JsonElement kVictim) ? kVictim.GetInt32() : 0,
                            TeamId   = kEl.TryGetProperty("teamId",   out JsonElement kTeam)   ? kTeam.GetInt32()   : 0,
                        };

                        // Assist ids are read with GetInt32 and no range check.
                        if (kEl.TryGetProperty("assistingIds", out JsonElement assistArr) && assistArr.ValueKind == JsonValueKind.Array)
                            foreach (JsonElement assist in assistArr.EnumerateArray())
                                kill.AssistingIds.Add(assist.GetInt32());

                        if (kEl.TryGetProperty("position", out JsonElement kPos) && kPos.ValueKind == JsonValueKind.Object)
                        {
                            kill.X = kPos.TryGetProperty("x", out JsonElement kx) ? kx.GetDouble() : 0;
                            kill.Y = kPos.TryGetProperty("y", out JsonElement ky) ? ky.GetDouble() : 0;
                        }

                        match.Kills.Add(kill);
                    }
                }

                // Each ward entry is copied with its raw type and action strings.
                if (root.TryGetProperty("wards", out JsonElement wardsArr) && wardsArr.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement wEl in wardsArr.EnumerateArray())
                    {
                        TimelineWard ward = new TimelineWard
                        {
                            Ts        = wEl.TryGetProperty("ts",        out JsonElement wTs)      ? wTs.GetInt32()      : 0,
                            CreatorId = wEl.TryGetProperty("creatorId", out JsonElement wCreator) ? wCreator.GetInt32() : 0,
                            TeamId    = wEl.TryGetProperty("teamId",    out JsonElement wTeam)    ? wTeam.GetInt32()    : 0,
                            WardType  = wEl.TryGetProperty("wardType",  out JsonElement wType)    ? wType.GetString() ?? ""   : "",
                            Action    = wEl.TryGetProperty("action",    out JsonElement wAction)  ? wAction.GetString() ?? "" : "",
                        };

                        // Each axis is set only when present, leaving the other null.
                        if (wEl.TryGetProperty("position", out JsonElement wPos) && wPos.ValueKind == JsonValueKind.Object)
                        {
                            if (wPos.TryGetProperty("x", out JsonElement wx))
                                ward.X = wx.GetDouble();
                            if (wPos.TryGetProperty("y", out JsonElement wy))
                                ward.Y = wy.GetDouble();
                        }

                        match.Wards.Add(ward);
                    }
                }

                // Key events need the participant list already built, because killer ids are
                // resolved against it.
                if (root.TryGetProperty("events", out JsonElement eventsArr) && eventsArr.ValueKind == JsonValueKind.Array)
                    match.KeyEvents = BuildMacroEvents(eventsArr, match.AllParticipants);

                return match;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies a numeric JSON array into dest from index 0, stopping at dest's length. Nothing
        /// happens when the property is missing or not an array.
        /// </summary>
        private static void ReadIntArray(JsonElement parent, string prop, int[] dest)
        {
            if (!parent.TryGetProperty(prop, out JsonElement arr) || arr.ValueKind != JsonValueKind.Array)
                return;

            int i = 0;
            foreach (JsonElement item in arr.EnumerateArray())
            {
                if (i >= dest.Length) break;
                // A value that does not fit Int32, such as 1234.7, is read as a double and
                // truncated by the cast to 1234. A non-numeric entry makes GetDouble throw.
                dest[i++] = item.TryGetInt32(out int v) ? v : (int)item.GetDouble();
            }
        }

        /// <summary>
        /// Turns raw events into localized key-event lines for buildings, elite monsters and game
        /// end, and sorts them by timestamp. Other event types and events without "type" are
        /// skipped.
        /// </summary>
        private static List<PostGameEvent> BuildMacroEvents(JsonElement arr, List<PostGameParticipant> participants)
        {
            // Ids are one-based positions in the participant list, the same numbering
            // GetMatchAsync gave ParticipantId, so an event's killerId of 3 resolves to the third
            // participant.
            Dictionary<int, PostGameParticipant> byId = participants
                .Select((p, i) => new { Id = i + 1, Participant = p })
                .ToDictionary(x => x.Id, x => x.Participant);

            List<PostGameEvent> result = new();

            // Localized strings are read through the current Loc instance, so every event
            // description uses the active language.
            AnalysisPostGameDict postGame = Loc.I.T.Analysis.PostGame;
            PostGameTimelineDict P = postGame.Timeline;
            GameObjectivesDict Objectives = Loc.I.T.Game.Objectives;

            // Team 100 maps to Team1, and every other id, including 0 from a missing field, maps
            // to Team2.
            string Side(int teamId) => teamId == 100 ? postGame.Team1 : postGame.Team2;

            int dragonCount = 0;
            int baronCount = 0;
            // Counts dragons per team so the fourth one can be labelled as the soul.
            Dictionary<int, int> dragonByTeam = new();

            foreach (JsonElement evt in arr.EnumerateArray())
            {
                if (!evt.TryGetProperty("type", out JsonElement typeProp)) continue;
                string? type = typeProp.GetString();
                int ts = evt.TryGetProperty("ts", out JsonElement tsProp) ? tsProp.GetInt32() : 0;

                switch (type)
                {
                    case "BUILDING_KILL":
                    {
                        // Missing string fields become empty strings, and a field holding JSON
                        // null gives null; both fall through to the default branches of the
                        // switches below.
                        string? buildingType = evt.TryGetProperty("buildingType", out JsonElement bt) ? bt.GetString() : "";
                        string? laneRaw = evt.TryGetProperty("laneType", out JsonElement lt) ? lt.GetString() : "";
                        string? towerStr = evt.TryGetProperty("towerType", out JsonElement tt) ? tt.GetString() : "";
                        int bKillerId = evt.TryGetProperty("killerId", out JsonElement bki) ? bki.GetInt32() : 0;
                        int bTeamId = evt.TryGetProperty("teamId", out JsonElement bti) ? bti.GetInt32() : 0;
                        // A killerId of 0, or one not in the participant list, shows the localized
                        // unknown-killer text.
                        string killerName = bKillerId > 0 && byId.TryGetValue(bKillerId, out PostGameParticipant? bKiller)
                            ? $"{bKiller.SummonerName} ({bKiller.ChampionName})"
                            : P.UnknownKiller;
                        string teamName = Side(bTeamId);
                        // The three known lane codes get short names; any other value is shown as
                        // it came.
                        string laneName = laneRaw switch
                        {
                            "TOP_LANE" => "Top", "MID_LANE" => "Mid", "BOT_LANE" => "Bot", _ => laneRaw ?? ""
                        };

                        string desc;
                        string icon;
                        // Any building type other than a tower is written up as an inhibitor.
                        if (buildingType == "TOWER_BUILDING")
                        {
                            // Outer, inner, base and nexus turrets map to T1, T2, T3 and Nexus;
                            // any other tower code is shown raw.
                            string tierName = towerStr switch
                            {
                                "OUTER_TURRET" => "T1", "INNER_TURRET" => "T2",
                                "BASE_TURRET" => "T3", "NEXUS_TURRET" => "Nexus", _ => towerStr ?? ""
                            };
                            // The format string receives lane, tier, killer and team, in that
                            // order.
                            desc = string.Format(P.TowerDestroyed, laneName, tierName, killerName, teamName);
                            icon = "🏰";
                        }
                        else
                        {
                            desc = string.Format(P.InhibitorDestroyed, laneName, killerName, teamName);
                            icon = "🏚️";
                        }

                        result.Add(new PostGameEvent { Type = "BUILDING", Description = desc, Icon = icon, TimestampMs = ts });
                        break;
                    }

                    case "ELITE_MONSTER_KILL":
                    {
                        string? monsterType = evt.TryGetProperty("monsterType", out JsonElement mt) ? mt.GetString() : "";
                        string? monsterSubType = evt.TryGetProperty("monsterSubType", out JsonElement mst) ? mst.GetString() : "";
                        int mKillerId = evt.TryGetProperty("killerId", out JsonElement mki) ? mki.GetInt32() : 0;
                        int mTeamId = evt.TryGetProperty("teamId", out JsonElement mti) ? mti.GetInt32() : 0;
                        // Kills with no resolvable killer are credited to the literal "Smite"
                        // label instead of the unknown-killer text.
                        string killerName = mKillerId > 0 && byId.TryGetValue(mKillerId, out PostGameParticipant? mKiller)
                            ? $"{mKiller.SummonerName} ({mKiller.ChampionName})"
                            : "Smite";
                        string teamName = Side(mTeamId);

                        string name;
                        string emoji;
                        string desc;

                        switch (monsterType)
                        {
                            case "BARON_NASHOR":
                                // The baron counter covers both teams, so names read "#1", "#2"
                                // and so on in the order the events arrive.
                                baronCount++;
                                name = Objectives.BaronNashor;
                                emoji = "👑";
                                desc = string.Format(P.ObjectiveKilled, $"{name} #{baronCount}", killerName, teamName) + P.BaronSuffix;
                                break;
                            case "DRAGON":
                                dragonCount++;
                                // The count starts at 0 the first time a team id is seen, then
                                // goes up for this kill.
                                if (!dragonByTeam.ContainsKey(mTeamId)) dragonByTeam[mTeamId] = 0;
                                dragonByTeam[mTeamId]++;
                                string subName = Objectives.DragonBySubType(monsterSubType);
                                int teamDrakes = dragonByTeam[mTeamId];
                                // A team's fourth dragon gets the soul suffix; every other count,
                                // including the fifth, uses the progress text. For example, a
                                // team's third drake formats DragonProgress with 3.
                                string progression = teamDrakes == 4
                                    ? P.DragonSoul
                                    : string.Format(P.DragonProgress, teamDrakes);
                                name = subName;
                                emoji = "🐉";
                                desc = string.Format(P.ObjectiveKilled, subName, killerName, teamName) + progression;
                                break;
                            case "RIFTHERALD":
                                name = Objectives.RiftHerald;
                                emoji = "👁️";
                                desc = string.Format(P.ObjectiveKilled, name, killerName, teamName);
                                break;
                            case "HORDE":
                                name = Objectives.Voidgrubs;
                                emoji = "🪲";
                                // Voidgrubs use the plural format, but with the same arguments as
                                // the other monsters.
                                desc = string.Format(P.ObjectiveKilledPlural, name, killerName, teamName);
                                break;
                            case "ATAKHAN":
                                name = Objectives.Atakhan;
                                emoji = "💀";
                                desc = string.Format(P.ObjectiveKilled, name, killerName, teamName);
                                break;
                            default:
                                // Unknown monster types are named through a format that shows the
                                // raw type string.
                                name = string.Format(Objectives.EliteMonsterUnknown, monsterType);
                                emoji = "⚔️";
                                desc = string.Format(P.ObjectiveKilled, name, killerName, teamName);
                                break;
                        }

                        result.Add(new PostGameEvent { Type = "OBJECTIVE", Description = desc, Icon = emoji, TimestampMs = ts });
                        break;
                    }

                    case "GAME_END":
                    {
                        // A missing winner gives 0, which Side reports as Team2.
                        int winTeam = evt.TryGetProperty("winningTeam", out JsonElement wt) ? wt.GetInt32() : 0;
                        result.Add(new PostGameEvent
                        {
                            Type = "END", Description = string.Format(P.GameEnd, Side(winTeam)),
                            Icon = "🏆", TimestampMs = ts
                        });
                        break;
                    }
                }
            }

            // Counters were assigned in input order before this sort. OrderBy is stable, so events
            // with the same timestamp keep their input order.
            return result.OrderBy(e => e.TimestampMs).ToList();
        }
    }
}
