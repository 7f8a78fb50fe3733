using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

// WorkshopService takes no HttpMessageHandler (like JungleWorkshopService): the tests cover the row
// mapping and the refusals decided before any request, with no account configured.
public class WorkshopTests
{
    [Theory]
    [InlineData(null, "u1", WorkshopLikes.Availability.SignedOut)]
    [InlineData("", "u1", WorkshopLikes.Availability.SignedOut)]
    [InlineData("u1", "U1", WorkshopLikes.Availability.Own)]
    [InlineData("u1", "u2", WorkshopLikes.Availability.Likeable)]
    [InlineData("u1", null, WorkshopLikes.Availability.Likeable)]
    public void LikesAreForSignedInUsersOnOthersBuilds(string? user, string? creator, WorkshopLikes.Availability expected)
        => Assert.Equal(expected, WorkshopLikes.Resolve(user, creator));

    [Fact]
    public void RowsMapToWorkshopBuildsWithSafeDefaults()
    {
        const string json = """
        [{"id":"7d9b1c1e-3a53-4f5e-9a39-0a4b7d1c2e11","titre":"Ahri burst","description":"one shot","creator_name":"Zed",
          "creator_id":"u2","champion":"Ahri","role":"MID","patch":"15.10",
          "items":[{"Id":"0b0c1f7e-1d4e-4a8e-9a55-8f7c2d6b3a10","Title":"Start",
                    "Items":[{"Id":1056,"Name":"Anneau de Doran","IconUrl":"https://x/1056.png","Count":2,"Gold":400}]}],
          "runes":{"Keystone":"Électrocution","SecondaryPath":"Sorcellerie"},
          "likes":4,"saves":9,"source_build_id":null,"created_at":"2025-03-01T10:00:00"},
         {"id":"8e9b1c1e-3a53-4f5e-9a39-0a4b7d1c2e12","titre":null,"creator_name":"Lux","champion":"Lux",
          "role":null,"patch":null,"items":{"broken":true},"runes":null,"likes":0,"saves":0,"created_at":"2025-03-02T10:00:00"}]
        """;

        var builds = WorkshopService.ParseBuilds(json);

        Assert.Equal(2, builds.Count);
        var ahri = builds[0];
        Assert.Equal(("Ahri burst", "one shot", "Zed", "u2", "Ahri", "MID", "15.10", 4, 9),
            (ahri.Titre, ahri.Description, ahri.CreatorName, ahri.CreatorId, ahri.Champion, ahri.Role, ahri.Patch, ahri.Likes, ahri.Saves));
        var ring = Assert.Single(Assert.Single(ahri.Items).Items);
        Assert.Equal((1056, "Anneau de Doran", 2, 400), (ring.Id, ring.Name, ring.Count, ring.Gold));
        Assert.Equal(("Électrocution", "Sorcellerie"), (ahri.Runes.Keystone, ahri.Runes.SecondaryPath));

        var lux = builds[1];
        Assert.Equal(("", "", "", null), (lux.Titre, lux.Role, lux.Patch, lux.CreatorId));
        Assert.Empty(lux.Items);
        Assert.Equal("", lux.Runes.Keystone);
    }

    [Fact]
    public async Task SignedOutActionsAreRefusedWithoutARequest()
    {
        var errors = Loc.I.T.Strategy.Workshop.Errors;
        Assert.Equal((false, errors.NotSignedInPublish), await WorkshopService.PublishAsync(
            "t", "d", "me", "Ahri", "mid", "15.10", new List<BuildBlock>(), new RuneConfig(), null));
        Assert.Equal((false, errors.NotSignedInUnpublish), await WorkshopService.UnpublishAsync(Guid.NewGuid()));
        Assert.Equal(((bool?)null, WorkshopLikes.ErrorKind.SignedOut), await WorkshopService.ToggleLikeAsync(Guid.NewGuid()));
        Assert.Empty(await WorkshopService.GetPublishedMapAsync(new[] { Guid.NewGuid() }));

        await WorkshopService.LoadLikedAsync();
        Assert.False(WorkshopService.LikesUnavailable);
    }
}
