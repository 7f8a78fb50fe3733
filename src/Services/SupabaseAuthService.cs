using System.Buffers.Text;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>Compte Supabase connecté : uuid, email et nom affiché (métadonnées Google).</summary>
public sealed record AuthUser(string Id, string? Email, string? DisplayName);

/// <summary>
/// Client de l'authentification Supabase (GoTrue) : connexion email / mot de passe ou Google (navigateur
/// système et retour sur un port local, PKCE), déconnexion, session gardée sur disque et jeton d'accès
/// rafraîchi avant son expiration. Les connexions rendent le texte d'erreur à afficher (Nav.Login), ou
/// null si elles ont réussi.
/// </summary>
public class SupabaseAuthService
{
    private static readonly HttpClient _sharedHttp = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>Le jeton est rafraîchi quand il lui reste moins que cette marge.</summary>
    private static readonly TimeSpan RefreshMargin = TimeSpan.FromSeconds(60);

    /// <summary>Temps laissé pour finir la connexion Google dans le navigateur.</summary>
    private static readonly TimeSpan GoogleTimeout = TimeSpan.FromMinutes(3);

    private readonly string _url;
    private readonly string _anonKey;
    private readonly HttpClient _http;
    private readonly SemaphoreSlim _refreshLock = new(1, 1);
    private Session? _session;

    private sealed record Session(string AccessToken, string RefreshToken, DateTimeOffset ExpiresAt, AuthUser User);

    public SupabaseAuthService(string supabaseUrl, string anonKey) : this(supabaseUrl, anonKey, null) { }

    internal SupabaseAuthService(string supabaseUrl, string anonKey, HttpMessageHandler? handler)
    {
        _url = supabaseUrl.TrimEnd('/');
        _anonKey = anonKey;
        _http = handler == null ? _sharedHttp : new HttpClient(handler);
        _session = LoadSession();
    }

    /// <summary>Levé à la connexion et à la déconnexion (pas aux rafraîchissements du jeton).</summary>
    public event Action? SessionChanged;

    public bool IsLoggedIn => _session != null;

    public AuthUser? CurrentUser => _session?.User;

    /// <summary>Dernier jeton d'accès connu, sans rafraîchissement.</summary>
    public string? AccessToken => _session?.AccessToken;

    /// <summary>Requête du backend au nom du compte connecté (apikey + jeton) ; null hors connexion.</summary>
    public async Task<HttpRequestMessage?> CreateAuthorizedRequestAsync(HttpMethod method, string url)
    {
        var token = await GetValidAccessTokenAsync();
        if (string.IsNullOrEmpty(token)) return null;
        var req = new HttpRequestMessage(method, url);
        req.Headers.Add("apikey", _anonKey);
        req.Headers.Add("Authorization", $"Bearer {token}");
        return req;
    }

    /// <summary>Jeton d'accès non expiré (rafraîchi s'il expire bientôt), ou null hors connexion. Un refresh
    /// token refusé par le serveur déconnecte ; hors ligne, le jeton actuel sert tant qu'il est valide.</summary>
    public async Task<string?> GetValidAccessTokenAsync()
    {
        var current = _session;
        if (current == null) return null;
        if (current.ExpiresAt - DateTimeOffset.UtcNow > RefreshMargin) return current.AccessToken;

        await _refreshLock.WaitAsync();
        try
        {
            var latest = _session;                      // un autre appel a pu rafraîchir entre-temps
            if (latest == null) return null;
            if (latest.ExpiresAt - DateTimeOffset.UtcNow > RefreshMargin) return latest.AccessToken;

            var (status, body) = await PostTokenAsync("refresh_token", new { refresh_token = latest.RefreshToken });
            if (!ReferenceEquals(_session, latest)) return _session?.AccessToken;   // déconnexion ou reconnexion entre-temps
            if (status is >= 200 and < 300 && ParseSession(body) is { } fresh)
            {
                SetSession(fresh, raise: false);
                return fresh.AccessToken;
            }
            if (status is 400 or 401)
            {
                SetSession(null, raise: true);          // session révoquée ou refresh token périmé
                return null;
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[Auth] {ex.GetType().Name} : {ex.Message}");
        }
        finally
        {
            _refreshLock.Release();
        }
        return current.ExpiresAt > DateTimeOffset.UtcNow ? current.AccessToken : null;
    }

    /// <summary>Connexion email / mot de passe (grant_type=password).</summary>
    public async Task<string?> SignInWithPasswordAsync(string email, string password)
    {
        var t = Loc.I.T.Nav.Login;
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password)) return t.ErrEmptyFields;
        try
        {
            var (status, body) = await PostTokenAsync("password", new { email = email.Trim(), password });
            if (status == 400) return t.ErrBadCredentials;
            return Accept(status, body) ? null : t.ErrSignIn;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[Auth] {ex.GetType().Name} : {ex.Message}");
            return t.ErrSignIn;
        }
    }

    /// <summary>Connexion Google : ouvre /auth/v1/authorize dans le navigateur système, attend le retour sur
    /// http://127.0.0.1:{port}/auth/callback/ puis échange le code (grant_type=pkce). Annulable.</summary>
    public async Task<string?> SignInWithGoogleAsync(CancellationToken ct)
    {
        var t = Loc.I.T.Nav.Login;
        try
        {
            var verifier = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
            var challenge = Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
            var redirect = $"http://127.0.0.1:{FreeLoopbackPort()}/auth/callback/";
            using var listener = new HttpListener();
            listener.Prefixes.Add(redirect);
            listener.Start();
            Process.Start(new ProcessStartInfo(
                $"{_url}/auth/v1/authorize?provider=google&redirect_to={Uri.EscapeDataString(redirect)}" +
                $"&code_challenge={challenge}&code_challenge_method=s256") { UseShellExecute = true });

            using var wait = CancellationTokenSource.CreateLinkedTokenSource(ct);
            wait.CancelAfter(GoogleTimeout);
            HttpListenerContext ctx;
            var pending = listener.GetContextAsync();
            try { ctx = await pending.WaitAsync(wait.Token); }
            catch (OperationCanceledException)
            {
                // Le listener fermé fait échouer l'attente abandonnée : l'erreur est lue ici, pas signalée plus tard.
                _ = pending.ContinueWith(p => p.Exception, TaskContinuationOptions.OnlyOnFaulted);
                return ct.IsCancellationRequested ? t.ErrGoogleCancelled : t.ErrGoogleTimeout;
            }

            var code = ctx.Request.QueryString["code"];
            var page = Encoding.UTF8.GetBytes("<html><body>Wyrm Forge : tu peux fermer cet onglet.</body></html>");
            ctx.Response.ContentType = "text/html; charset=utf-8";
            await ctx.Response.OutputStream.WriteAsync(page, CancellationToken.None);
            ctx.Response.Close();
            if (string.IsNullOrEmpty(code)) return t.ErrGoogleNoCode;

            var (status, body) = await PostTokenAsync("pkce", new { auth_code = code, code_verifier = verifier });
            return Accept(status, body) ? null : t.ErrTokenExchange;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[Auth] {ex.GetType().Name} : {ex.Message}");
            return t.ErrGoogle;
        }
    }

    /// <summary>Déconnexion : la session locale est effacée tout de suite, puis le serveur est prévenu
    /// (/auth/v1/logout) au mieux.</summary>
    public async Task SignOutAsync()
    {
        var token = _session?.AccessToken;
        SetSession(null, raise: true);
        if (token == null) return;
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Post, $"{_url}/auth/v1/logout");
            req.Headers.Add("apikey", _anonKey);
            req.Headers.Add("Authorization", $"Bearer {token}");
            using var res = await _http.SendAsync(req);
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[Auth] {ex.GetType().Name} : {ex.Message}");
        }
    }

    private async Task<(int status, string body)> PostTokenAsync(string grantType, object payload)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, $"{_url}/auth/v1/token?grant_type={grantType}");
        req.Headers.Add("apikey", _anonKey);
        req.Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        using var res = await _http.SendAsync(req);
        return ((int)res.StatusCode, await res.Content.ReadAsStringAsync());
    }

    /// <summary>Réponse de /token réussie et lisible : la session est adoptée et signalée.</summary>
    private bool Accept(int status, string body)
    {
        if (status is < 200 or >= 300 || ParseSession(body) is not { } session) return false;
        SetSession(session, raise: true);
        return true;
    }

    /// <summary>{access_token, refresh_token, expires_at | expires_in, user:{id, email, user_metadata}}.</summary>
    private static Session? ParseSession(string body)
    {
        using var doc = JsonDocument.Parse(body);
        var r = doc.RootElement;
        if (Str(r, "access_token") is not { } access || Str(r, "refresh_token") is not { } refresh
            || !r.TryGetProperty("user", out var u) || Str(u, "id") is not { } id) return null;
        var expiresAt = r.TryGetProperty("expires_at", out var at) && at.TryGetInt64(out var unix)
            ? DateTimeOffset.FromUnixTimeSeconds(unix)
            : DateTimeOffset.UtcNow.AddSeconds(r.TryGetProperty("expires_in", out var inn) && inn.TryGetInt32(out var s) ? s : 0);
        string? name = u.TryGetProperty("user_metadata", out var meta) ? Str(meta, "full_name") ?? Str(meta, "name") : null;
        return new Session(access, refresh, expiresAt, new AuthUser(id, Str(u, "email"), name));
    }

    private static string? Str(JsonElement e, string name)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() : null;

    private static int FreeLoopbackPort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // ── Session sur disque ────────────────────────────────────────────────

    /// <summary>Court-circuit du dossier de la session en test unitaire : on passe un dossier temp au lieu
    /// de %APPDATA%\Logiciel-Assistant-LOL.</summary>
    internal static string? SessionDirOverride { get; set; }
    private static string SessionPath => Path.Combine(SessionDirOverride
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Logiciel-Assistant-LOL"),
        "session.json");

    private void SetSession(Session? session, bool raise)
    {
        _session = session;
        try
        {
            if (session == null) File.Delete(SessionPath);
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SessionPath)!);
                File.WriteAllText(SessionPath, JsonSerializer.Serialize(session));
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[Auth] {ex.GetType().Name} : {ex.Message}");
        }
        if (raise) SessionChanged?.Invoke();
    }

    private static Session? LoadSession()
    {
        try
        {
            return File.Exists(SessionPath) ? JsonSerializer.Deserialize<Session>(File.ReadAllText(SessionPath)) : null;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[Auth] {ex.GetType().Name} : {ex.Message}");
            return null;
        }
    }
}
