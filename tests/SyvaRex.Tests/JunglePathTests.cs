using System.Net;
using System.Text;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

// JunglePath.Strokes porte des System.Windows.Point : sérialiser un chemin ou un tracé demande WindowsBase,
// absent sous Linux. Les tests restent donc sur ce qui ne sérialise pas de tracé (règles pures, lecture
// de lignes sans tracés, import en mémoire) ; l'envoi, la sauvegarde et l'enregistrement local ne s'y testent pas.
public class JunglePathSyncTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("jungle").FullName;

    public JunglePathSyncTests()
    {
        JunglePathService.StoreDirOverride = _dir;
        JunglePathService.Paths.Clear();
    }

    public void Dispose()
    {
        JunglePathService.Paths.Clear();
        JunglePathService.StoreDirOverride = null;
        Directory.Delete(_dir, true);
    }

    private static string Jwt(DateTimeOffset exp)
    {
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return B64("{\"alg\":\"HS256\"}") + "." + B64("{\"exp\":" + exp.ToUnixTimeSeconds() + "}") + ".sig";
    }

    private sealed class Handler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        public List<HttpRequestMessage> Requests { get; } = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Requests.Add(request);
            return Task.FromResult(answer(request));
        }
    }

    [Fact]
    public void MergePlanPushesImportsDeletesElsewhereAndUpdatesNewer()
    {
        var t0 = new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var pending = new JunglePath { Name = "pending" };
        var deletedElsewhere = new JunglePath { Name = "gone", IsSynced = true, SyncedUserId = "u1" };
        var otherAccount = new JunglePath { Name = "other", IsSynced = true, SyncedUserId = "u2" };
        var stale = new JunglePath { Name = "stale", IsSynced = true, SyncedUserId = "u1", RemoteUpdatedAt = t0 };
        var current = new JunglePath { Name = "current", IsSynced = true, SyncedUserId = "u1", RemoteUpdatedAt = t0 };
        var fresh = new JunglePath { Name = "fresh" };
        var remotes = new List<JunglePath>
        {
            new() { Id = stale.Id, Name = "stale v2", RemoteUpdatedAt = t0.AddHours(1) },
            new() { Id = current.Id, Name = "current", RemoteUpdatedAt = t0 },
            fresh,
        };

        var plan = JunglePathSyncService.PlanMerge(
            new[] { pending, deletedElsewhere, otherAccount, stale, current }, remotes, "u1");

        Assert.Equal(new[] { pending }, plan.ToPush);
        Assert.Equal(new[] { fresh }, plan.ToImport);
        Assert.Equal(new[] { deletedElsewhere }, plan.ToDeleteLocally);
        var update = Assert.Single(plan.ToUpdate);
        Assert.Same(stale, update.Local);
        Assert.Equal("stale v2", update.Remote.Name);
    }

    [Fact]
    public void NewerNeedsARemoteDateAndTakesAnyWhenNoneWasSeen()
    {
        var t = DateTimeOffset.UtcNow;
        Assert.False(JunglePathSyncService.IsNewer(null, t));
        Assert.True(JunglePathSyncService.IsNewer(t, null));
        Assert.True(JunglePathSyncService.IsNewer(t.AddSeconds(1), t));
        Assert.False(JunglePathSyncService.IsNewer(t, t));
    }

    [Fact]
    public void JwtIsUsableOnlyBeforeItsExpiry()
    {
        var now = DateTimeOffset.UtcNow;
        Assert.True(JunglePathSyncService.IsJwtUsable(Jwt(now.AddMinutes(5)), now));
        Assert.False(JunglePathSyncService.IsJwtUsable(Jwt(now.AddMinutes(-1)), now));
        Assert.False(JunglePathSyncService.IsJwtUsable(null, now));
        Assert.False(JunglePathSyncService.IsJwtUsable("a.b", now));
        Assert.False(JunglePathSyncService.IsJwtUsable("a.!!!.c", now));
        Assert.False(JunglePathSyncService.IsJwtUsable(Jwt(now.AddMinutes(5)).Split('.')[0] + ".e30.sig", now));
    }

    [Fact]
    public void RowsOfAnotherAccountOrInvalidAreSkipped()
    {
        var id = Guid.NewGuid();
        var rows = JunglePathSyncService.ParseRows($$"""
            [{"id":"{{id}}","user_id":"u1","name":"Full clear","champion":"Vi","side":"Red",
              "elements":[{"Type":0,"Label":"RedBuff_Red","Order":1},{"Type":99}],
              "updated_at":"2025-01-02T03:04:05+00:00"},
             {"id":"{{Guid.NewGuid()}}","user_id":"u2","name":"x","side":"Blue"},
             {"id":"{{Guid.NewGuid()}}","user_id":"u1","name":" ","side":"Blue"},
             {"id":"{{Guid.NewGuid()}}","user_id":"u1","name":"x","side":"Center"},
             {"user_id":"u1","name":"x","side":"Blue"}]
            """, "u1", out int skipped);

        var path = Assert.Single(rows!);
        Assert.Equal(4, skipped);
        Assert.Equal(id, path.Id);
        Assert.Equal("Red", path.Side);
        Assert.Equal("RedBuff_Red", Assert.Single(path.Elements).Label);
        Assert.True(path.IsSynced);
        Assert.Equal("u1", path.SyncedUserId);
        Assert.False(path.IsActive);
        Assert.Equal(new DateTimeOffset(2025, 1, 2, 3, 4, 5, TimeSpan.Zero), path.RemoteUpdatedAt);
        Assert.Null(JunglePathSyncService.ParseRows("{\"id\":1}", "u1", out _));
        Assert.Null(JunglePathSyncService.ParseRows("<html>", "u1", out _));
    }

    [Fact]
    public void ReenablingTheFlagFetchesTheAccountPathsAndImportsThem()
    {
        var id = Guid.NewGuid();
        var handler = new Handler(_ => new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent($$"""[{"id":"{{id}}","user_id":"u1","name":"Remote","champion":"Vi","side":"Blue"}]"""),
        });
        bool enabled = false;
        var sync = new JunglePathSyncService("https://example.test/", "anon", () => "u1",
            () => Task.FromResult<string?>(Jwt(DateTimeOffset.UtcNow.AddHours(1))), handler, () => enabled);
        int changes = 0;
        Action onChanged = () => changes++;
        JunglePathService.PathsChanged += onChanged;
        try
        {
            Assert.Null(sync.OnFlagsChanged());
            Assert.Empty(handler.Requests);

            enabled = true;
            sync.OnFlagsChanged()!.GetAwaiter().GetResult();

            var req = Assert.Single(handler.Requests);
            Assert.Equal(HttpMethod.Get, req.Method);
            Assert.StartsWith("https://example.test/rest/v1/jungle_paths?", req.RequestUri!.ToString());
            Assert.Contains("user_id=eq.u1", req.RequestUri.Query);
            Assert.Equal("anon", req.Headers.GetValues("apikey").Single());
            Assert.StartsWith("Bearer ", req.Headers.Authorization!.ToString());
            Assert.Equal("Remote", Assert.Single(JunglePathService.Paths, p => p.Id == id).Name);
            Assert.Equal(1, changes);
        }
        finally { JunglePathService.PathsChanged -= onChanged; }
    }
}

public class JungleWorkshopTests : IDisposable
{
    public JungleWorkshopTests() => JunglePathService.Paths.Clear();

    public void Dispose() => JunglePathService.Paths.Clear();

    [Fact]
    public void AlreadySavedMeansAWorkshopCopyWithTheSameTitleCreatorAndChampion()
    {
        var shared = new WorkshopJunglePath { Titre = "Full clear", CreatorName = "Nox", Champion = "Vi" };
        JunglePathService.Paths.Add(new JunglePath { Name = "Full clear", Creator = "Nox", Champion = "Vi" });
        JunglePathService.Paths.Add(new JunglePath { Name = "Full clear", Creator = "Other", Champion = "Vi", IsFromWorkshop = true });
        Assert.False(JungleWorkshopService.IsAlreadySaved(shared));

        JunglePathService.Paths.Add(new JunglePath { Name = "Full clear", Creator = "Nox", Champion = "Vi", IsFromWorkshop = true });
        Assert.True(JungleWorkshopService.IsAlreadySaved(shared));
    }
}
