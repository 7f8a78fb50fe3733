/*
 * Talks to the locally running game client over its HTTPS API on the loopback address. TryConnect
 * finds the client process, reads the port and auth token from its command line through WMI, and
 * stores a configured HttpClient in static state. Every request method connects lazily when no
 * client is held, and SendAsync, GetChampSelectSessionAsync and GetCurrentSummonerAsync drop the
 * client when a request throws, so the next call reconnects. The install directory is cached per
 * process id, and the champion id table is cached once it loads.
 */
using System.Diagnostics;
using System.Management;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// IsActive is true on every session that GetChampSelectSessionAsync returns; MyTeam holds the
/// entries of the myTeam array.
/// </summary>
public class ChampSelectSession
{
    public bool IsActive { get; set; }
    public List<ChampSelectPick> MyTeam { get; set; } = new();
}

/// <summary>
/// ChampionId 0 means no champion is chosen yet, and ChampionKey and ChampionName stay empty in
/// that case.
/// </summary>
public class ChampSelectPick
{
    public int ChampionId { get; set; }
    public string ChampionName { get; set; } = "";
    public string ChampionKey { get; set; } = "";
    public string AssignedPosition { get; set; } = "";
    public bool IsLocalPlayer { get; set; }
}

public static class LcuService
{
    /// <summary>
    /// Overwritten on each TryConnect that finds both arguments.
    /// </summary>
    private static string _port = "";
    private static string _token = "";
    private static bool _connected = false;
    /// <summary>
    /// Null means not connected; the request methods call TryConnect when they find it null.
    /// </summary>
    private static HttpClient? _http;

    public static bool IsConnected => _connected;

    /// <summary>
    /// Returns false when no client process runs, its command line can't be read, or either
    /// argument is missing. Any exception also returns false and leaves the previous client in
    /// place.
    /// </summary>
    public static bool TryConnect()
    {
        try
        {
            var processes = Process.GetProcessesByName("LeagueClientUx");
            if (processes.Length == 0) return false;

            // Récupère les arguments de ligne de commande via WMI
            var cmdLine = GetCommandLine(processes[0]);
            if (string.IsNullOrEmpty(cmdLine)) return false;

            // The port is digits only, and the token is letters, digits, underscores and hyphens.
            var portMatch  = Regex.Match(cmdLine, @"--app-port=(\d+)");
            var tokenMatch = Regex.Match(cmdLine, @"--remoting-auth-token=([\w-]+)");

            if (!portMatch.Success || !tokenMatch.Success) return false;

            _port  = portMatch.Groups[1].Value;
            _token = tokenMatch.Groups[1].Value;

            // Le client local présente un certificat auto-signé : il n'est
            // accepté que pour les requêtes en boucle locale.
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (request, _, _, errors) =>
                    errors == System.Net.Security.SslPolicyErrors.None
                    || request.RequestUri?.IsLoopback == true
            };

            // With BaseAddress set, callers pass relative paths such as
            // "/lol-champ-select/v1/session".
            var http = new HttpClient(handler)
            {
                BaseAddress = new Uri($"https://127.0.0.1:{_port}")
            };

            // Builds Basic auth from the fixed user name in the string and the token taken from
            // the command line.
            var auth = Convert.ToBase64String(
                System.Text.Encoding.ASCII.GetBytes($"riot:{_token}"));
            http.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", auth);

            // The client is stored only after it is fully built, so no half-configured client is
            // ever visible.
            _http       = http;
            _connected  = true;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    // Répertoire d'installation du client LoL, lu depuis l'argument
    // --install-directory du process client et relu seulement quand le
    // process change.
    private static readonly object _installLock = new();
    /// <summary>
    /// -1 never matches a real pid, so the first call always reads the command line.
    /// </summary>
    private static int _installPid = -1;
    private static string? _installDirectory;

    /// <summary>
    /// Returns null when no client process runs or on any error; only the first matching process is
    /// used.
    /// </summary>
    public static string? CurrentInstallDirectory()
    {
        try
        {
            var processes = Process.GetProcessesByName("LeagueClientUx");
            try
            {
                if (processes.Length == 0)
                    return null;

                var pid = processes[0].Id;
                lock (_installLock)
                {
                    // Ne relit la ligne de commande que si le process a changé
                    if (_installPid != pid)
                    {
                        // The result is cached even when it is null, so a process without the
                        // argument is not re-read until the pid changes.
                        _installDirectory = ParseInstallDirectory(GetCommandLine(processes[0]));
                        _installPid = pid;
                    }
                    return _installDirectory;
                }
            }
            finally
            {
                // Every Process object returned is disposed, including those after the first.
                foreach (var p in processes) p.Dispose();
            }
        }
        catch
        {
            return null;
        }
    }

    // Isole la valeur de --install-directory de la ligne de commande : la
    // valeur se termine au premier guillemet, nouvel argument "--" ou fin de
    // chaîne, quel que soit son propre espacement interne.
    public static string? ParseInstallDirectory(string commandLine)
    {
        // Worked case: for the input --install-directory=D:/Apps/Client/" --x, the tail is
        // D:/Apps/Client/" --x. The quote comes before " --", so the value is D:/Apps/Client/,
        // which becomes D:\Apps\Client.
        if (string.IsNullOrEmpty(commandLine))
            return null;

        const string marker = "--install-directory=";
        // The marker is matched case-insensitively, and only its first occurrence is used.
        var idx = commandLine.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
        if (idx < 0)
            return null;

        var tail = commandLine[(idx + marker.Length)..];
        var end = tail.IndexOf('"');
        var nextArg = tail.IndexOf(" --", StringComparison.Ordinal);
        // Ends at whichever comes first, the quote or " --". If neither is found, end stays -1 and
        // the whole tail is taken.
        if (end < 0 || (nextArg >= 0 && nextArg < end))
            end = nextArg;

        // Forward slashes become backslashes and trailing backslashes are cut; an empty or blank
        // value gives null.
        var value = (end < 0 ? tail : tail[..end]).Trim().Replace('/', '\\').TrimEnd('\\');
        return value.Length == 0 ? null : value;
    }

    /// <summary>
    /// Returns the CommandLine of the first matching WMI row, or "" when there is no row, the value
    /// is null, or the query throws.
    /// </summary>
    private static string GetCommandLine(Process process)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(
                $"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}");
            foreach (var obj in searcher.Get())
                return obj["CommandLine"]?.ToString() ?? "";
        }
        catch { }
        return "";
    }

    /// <summary>
    /// Non-success responses are returned as they are, and the caller must dispose the response.
    /// Null means no connection could be made or the send threw, and a throw also drops the client.
    /// </summary>
    public static async Task<HttpResponseMessage?> SendAsync(HttpMethod method, string path, object? body = null)
    {
        if (_http == null && !TryConnect()) return null;

        try
        {
            // Disposing the request after the await leaves the returned response usable.
            using var req = new HttpRequestMessage(method, path);
            if (body != null)
            {
                var json = JsonSerializer.Serialize(body);
                req.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            }
            return await _http!.SendAsync(req);
        }
        catch
        {
            _connected = false;
            _http      = null;
            return null;
        }
    }

    /// <summary>
    /// Returns null when there is no connection, the status is not a success, or deserialization
    /// fails. The response is always disposed here.
    /// </summary>
    public static async Task<T?> GetJsonAsync<T>(string path) where T : class
    {
        var response = await SendAsync(HttpMethod.Get, path);
        if (response == null) return null;

        using (response)
        {
            if (!response.IsSuccessStatusCode) return null;

            try
            {
                var json = await response.Content.ReadAsStringAsync();
                return JsonSerializer.Deserialize<T>(json, _lcuJson);
            }
            catch { return null; }
        }
    }

    private static readonly JsonSerializerOptions _lcuJson = new()
    {
        PropertyNameCaseInsensitive = true
    };

    // Table d'id LCU -> (Alias, Name) tirée de champion-summary.json, chargée
    // une fois puis mise en cache.
    private static Dictionary<int, (string Alias, string Name)>? _championsById;

    /// <summary>
    /// Loads once per process. A failed or empty load is not cached, so the next call retries.
    /// </summary>
    private static async Task<Dictionary<int, (string Alias, string Name)>?> GetChampionsByIdAsync()
    {
        if (_championsById != null) return _championsById;
        if (_http == null && !TryConnect()) return null;

        try
        {
            var response = await _http!.GetAsync("/lol-game-data/assets/v1/champion-summary.json");
            if (!response.IsSuccessStatusCode) return null;

            var json = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Array) return null;

            var map = new Dictionary<int, (string, string)>();
            foreach (var entry in doc.RootElement.EnumerateArray())
            {
                // Entries with a missing or non-positive id, or an empty alias, are skipped. A
                // repeated id keeps its last entry.
                var id = entry.TryGetProperty("id", out var idEl) ? idEl.GetInt32() : -1;
                if (id <= 0) continue;
                var alias = entry.TryGetProperty("alias", out var al) ? al.GetString() ?? "" : "";
                if (alias.Length == 0) continue;
                var name = entry.TryGetProperty("name", out var nm) ? nm.GetString() ?? "" : "";
                map[id] = (alias, name);
            }
            if (map.Count == 0) return null;

            _championsById = map;
            return _championsById;
        }
        catch
        {
            return null;
        }
    }

    public static async Task<ChampSelectSession?> GetChampSelectSessionAsync()
    {
        // A non-success status returns null but keeps the connection; only an exception resets it.
        if (_http == null && !TryConnect()) return null;

        try
        {
            var response = await _http!.GetAsync("/lol-champ-select/v1/session");
            if (!response.IsSuccessStatusCode) return null;

            var json = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(json);
            var session = new ChampSelectSession { IsActive = true };

            // -1 stands for no local cell, so no member is then marked IsLocalPlayer.
            var localCellId = doc.RootElement.TryGetProperty("localPlayerCellId", out var cellEl)
                ? cellEl.GetInt32() : -1;

            // May be null; the names then come only from the local champion data below.
            var championsById = await GetChampionsByIdAsync();

            if (doc.RootElement.TryGetProperty("myTeam", out var myTeam))
            {
                foreach (var member in myTeam.EnumerateArray())
                {
                    // A missing championId is read as 0, so no key or name is looked up.
                    var champId = member.TryGetProperty("championId", out var ci)
                        ? ci.GetInt32() : 0;
                    var position = member.TryGetProperty("assignedPosition", out var ap)
                        ? ap.GetString() ?? "" : "";
                    var isLocal = member.TryGetProperty("cellId", out var cell)
                        && localCellId >= 0 && cell.GetInt32() == localCellId;

                    var championKey = "";
                    var championName = "";
                    if (champId > 0)
                    {
                        // The server table supplies the key first, so a local key is used only
                        // when the table has no entry.
                        if (championsById != null && championsById.TryGetValue(champId, out var entry))
                        {
                            championKey = entry.Alias;
                            championName = entry.Name;
                        }

                        // Données locales : complètent la clé si elle manque
                        // et fournissent le nom quand il est connu.
                        var local = ChampionService.Champions
                            .FirstOrDefault(c => c.NumericKey == champId.ToString());
                        if (local != null)
                        {
                            if (championKey.Length == 0) championKey = local.Id;
                            if (!string.IsNullOrEmpty(local.Name)) championName = local.Name;
                        }
                    }

                    // Members are added in the order of the myTeam array.
                    session.MyTeam.Add(new ChampSelectPick
                    {
                        ChampionId       = champId,
                        ChampionName     = championName,
                        ChampionKey      = championKey,
                        AssignedPosition = position,
                        IsLocalPlayer    = isLocal
                    });
                }
            }

            return session;
        }
        catch
        {
            // Any parse or request error drops the client so the next call reconnects.
            _connected = false;
            _http      = null;
            return null;
        }
    }

    /// <summary>
    /// Null when there is no session, no local member, or the local player has not chosen a
    /// champion (id 0).
    /// </summary>
    public static async Task<ChampSelectPick?> GetLocalPickAsync()
    {
        var session = await GetChampSelectSessionAsync();
        if (session == null || !session.IsActive) return null;

        var local = session.MyTeam.FirstOrDefault(p => p.IsLocalPlayer);
        return local != null && local.ChampionId > 0 ? local : null;
    }

    // Invocateur actuellement connecté dans le client LoL (PUUID +
    // display name + RiotID lisible). gameName/gameTag viennent d'un second
    // appel /lol-chat/v1/me ; ils restent vides si cet appel échoue.
    public static async Task<(string Puuid, string DisplayName, string GameName, string GameTag)?> GetCurrentSummonerAsync()
    {
        if (_http == null && !TryConnect()) return null;

        try
        {
            var response = await _http!.GetAsync("/lol-summoner/v1/current-summoner");
            if (!response.IsSuccessStatusCode) return null;

            var json = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(json);
            var puuid = doc.RootElement.TryGetProperty("puuid", out var pu) ? pu.GetString() ?? "" : "";
            var displayName = doc.RootElement.TryGetProperty("displayName", out var dn) ? dn.GetString() ?? "" : "";
            // A missing puuid gives null, because the puuid is the only required field.
            if (string.IsNullOrEmpty(puuid)) return null;

            var gameName = "";
            var gameTag = "";
            // The chat call has its own try, so its failure only leaves gameName and gameTag
            // empty.
            try
            {
                var chatResp = await _http.GetAsync("/lol-chat/v1/me");
                if (chatResp.IsSuccessStatusCode)
                {
                    var chatJson = await chatResp.Content.ReadAsStringAsync();
                    using var chatDoc = JsonDocument.Parse(chatJson);
                    gameName = chatDoc.RootElement.TryGetProperty("gameName", out var gn) ? gn.GetString() ?? "" : "";
                    gameTag = chatDoc.RootElement.TryGetProperty("gameTag", out var gt) ? gt.GetString() ?? "" : "";
                }
            }
            catch { }

            return (puuid, displayName, gameName, gameTag);
        }
        catch
        {
            // Only an exception resets the connection; a non-success status keeps it.
            _connected = false;
            _http = null;
            return null;
        }
    }

    /// <summary>
    /// Safe to call when not connected; the next request method reconnects through TryConnect.
    /// </summary>
    public static void Disconnect()
    {
        _http?.Dispose();
        _http      = null;
        _connected = false;
    }
}
