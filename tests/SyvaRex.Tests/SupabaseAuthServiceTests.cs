using System.Net;
using System.Net.Http;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

public class SupabaseAuthServiceTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "auth-tests-" + Guid.NewGuid().ToString("N"));
    private readonly FakeAuthServer _server = new();

    public SupabaseAuthServiceTests() => SupabaseAuthService.SessionDirOverride = _dir;

    public void Dispose()
    {
        SupabaseAuthService.SessionDirOverride = null;
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    private SupabaseAuthService NewService() => new("https://proj.example/", "anon", _server);

    private static string Tokens(string access, int expiresIn) =>
        $"{{\"access_token\":\"{access}\",\"refresh_token\":\"r-{access}\",\"expires_in\":{expiresIn}," +
        "\"user\":{\"id\":\"u1\",\"email\":\"a@b.c\",\"user_metadata\":{\"full_name\":\"Ahri\"}}}";

    private async Task<SupabaseAuthService> SignedInAsync(int expiresIn)
    {
        var auth = NewService();
        _server.Next(HttpStatusCode.OK, Tokens("a1", expiresIn));
        Assert.Null(await auth.SignInWithPasswordAsync("a@b.c", "pw"));
        return auth;
    }

    [Fact]
    public async Task PasswordSignInSavesTheSessionAndANewInstanceReadsItBack()
    {
        var auth = NewService();
        int changes = 0;
        auth.SessionChanged += () => changes++;
        _server.Next(HttpStatusCode.OK, Tokens("a1", 3600));

        Assert.Null(await auth.SignInWithPasswordAsync(" a@b.c ", "pw"));

        var (req, body) = _server.Requests.Single();
        Assert.Equal("https://proj.example/auth/v1/token?grant_type=password", req.RequestUri!.ToString());
        Assert.Equal("anon", req.Headers.GetValues("apikey").Single());
        Assert.Contains("\"email\":\"a@b.c\"", body);
        Assert.Equal(1, changes);

        var restored = NewService();
        Assert.True(restored.IsLoggedIn);
        Assert.Equal(new AuthUser("u1", "a@b.c", "Ahri"), restored.CurrentUser);
        Assert.Equal("a1", await restored.GetValidAccessTokenAsync());
        Assert.Single(_server.Requests);                       // jeton encore frais : pas de refresh
    }

    [Fact]
    public async Task PasswordSignInErrorsMapToTheLoginStrings()
    {
        var t = Loc.I.T.Nav.Login;
        var auth = NewService();

        Assert.Equal(t.ErrEmptyFields, await auth.SignInWithPasswordAsync("a@b.c", ""));
        Assert.Empty(_server.Requests);

        _server.Next(HttpStatusCode.BadRequest, """{"error_code":"invalid_credentials"}""");
        Assert.Equal(t.ErrBadCredentials, await auth.SignInWithPasswordAsync("a@b.c", "bad"));

        _server.Next(HttpStatusCode.InternalServerError, "oops");
        Assert.Equal(t.ErrSignIn, await auth.SignInWithPasswordAsync("a@b.c", "pw"));

        _server.Fail = true;
        Assert.Equal(t.ErrSignIn, await auth.SignInWithPasswordAsync("a@b.c", "pw"));

        Assert.False(auth.IsLoggedIn);
        Assert.False(File.Exists(Path.Combine(_dir, "session.json")));
    }

    [Fact]
    public async Task TokenAboutToExpireIsRefreshedAndTheNewSessionSaved()
    {
        var auth = await SignedInAsync(expiresIn: 30);
        int changes = 0;
        auth.SessionChanged += () => changes++;
        _server.Next(HttpStatusCode.OK, Tokens("a2", 3600));

        Assert.Equal("a2", await auth.GetValidAccessTokenAsync());

        var (req, body) = _server.Requests.Last();
        Assert.Equal("https://proj.example/auth/v1/token?grant_type=refresh_token", req.RequestUri!.ToString());
        Assert.Contains("\"refresh_token\":\"r-a1\"", body);
        Assert.Equal(0, changes);
        Assert.Equal("a2", await NewService().GetValidAccessTokenAsync());
        Assert.Equal(2, _server.Requests.Count);
    }

    [Fact]
    public async Task RefreshFailureSignsOutOnlyWhenTheServerRefusesTheRefreshToken()
    {
        var auth = await SignedInAsync(expiresIn: 30);

        _server.Fail = true;                                   // hors ligne : le jeton encore valide sert
        Assert.Equal("a1", await auth.GetValidAccessTokenAsync());
        Assert.True(auth.IsLoggedIn);

        _server.Fail = false;
        int changes = 0;
        auth.SessionChanged += () => changes++;
        _server.Next(HttpStatusCode.BadRequest, """{"error_code":"refresh_token_not_found"}""");
        Assert.Null(await auth.GetValidAccessTokenAsync());
        Assert.False(auth.IsLoggedIn);
        Assert.Equal(1, changes);
        Assert.False(NewService().IsLoggedIn);
    }

    [Fact]
    public async Task SignOutClearsTheSessionAndRevokesItOnTheServer()
    {
        var auth = await SignedInAsync(expiresIn: 3600);
        int changes = 0;
        auth.SessionChanged += () => changes++;
        _server.Next(HttpStatusCode.NoContent, "");

        await auth.SignOutAsync();

        Assert.False(auth.IsLoggedIn);
        Assert.Null(auth.CurrentUser);
        Assert.Null(await auth.GetValidAccessTokenAsync());
        Assert.Equal(1, changes);
        var (req, _) = _server.Requests.Last();
        Assert.Equal("https://proj.example/auth/v1/logout", req.RequestUri!.ToString());
        Assert.Equal("Bearer a1", req.Headers.Authorization!.ToString());
        Assert.False(NewService().IsLoggedIn);
    }

    [Fact]
    public async Task SignOutWhileATokenRefreshIsInFlightStaysSignedOut()
    {
        var auth = await SignedInAsync(expiresIn: 30);
        _server.Next(HttpStatusCode.OK, Tokens("a2", 3600));
        _server.Next(HttpStatusCode.NoContent, "");
        _server.InFlight = auth.SignOutAsync;

        Assert.Null(await auth.GetValidAccessTokenAsync());
        Assert.False(auth.IsLoggedIn);
        Assert.False(NewService().IsLoggedIn);
    }

    [Theory]
    [InlineData(1, "", "", "j1")]
    [InlineData(0, "2026-03-09", "j1", "j0")]   // montré la veille en j1 : le jour même reste à montrer
    [InlineData(1, "2026-03-10", "j1", null)]   // déjà montré aujourd'hui pour cette phase
    [InlineData(2, "", "", null)]
    [InlineData(-1, "", "", null)]
    public void RenewalReminderOnceADayPerPhase(int daysLeft, string lastDate, string lastPhase, string? expected)
    {
        var today = new DateTime(2026, 3, 10, 18, 0, 0);
        Assert.Equal(expected, RenewalReminder.PhaseToShow(today.Date.AddDays(daysLeft).AddHours(9), today, lastDate, lastPhase));
    }

    /// <summary>Répond aux requêtes dans l'ordre prévu, et les garde pour les vérifications.</summary>
    private sealed class FakeAuthServer : HttpMessageHandler
    {
        private readonly Queue<(HttpStatusCode, string)> _answers = new();
        public List<(HttpRequestMessage Request, string Body)> Requests { get; } = new();
        public bool Fail { get; set; }

        /// <summary>Lancé une fois pendant une requête, avant que sa réponse ne revienne.</summary>
        public Func<Task>? InFlight { get; set; }

        public void Next(HttpStatusCode status, string body) => _answers.Enqueue((status, body));

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Requests.Add((request, request.Content == null ? "" : await request.Content.ReadAsStringAsync(ct)));
            if (Fail) throw new HttpRequestException("offline");
            var (status, body) = _answers.Dequeue();
            if (InFlight is { } inFlight) { InFlight = null; await inFlight(); }
            return new HttpResponseMessage(status) { Content = new StringContent(body) };
        }
    }
}
