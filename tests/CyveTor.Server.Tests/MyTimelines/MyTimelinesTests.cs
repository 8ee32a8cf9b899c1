/*
 * Tests the admin timeline list and the merge of a user timeline into the owner's server tag
 * timeline, against one MyTimelinesServer shared by the class. The merge test deletes user-1 and
 * changes tags-1. The refused-call test therefore checks only that user-2 and tags-1 still exist,
 * which holds whichever test runs first.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.Entities;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests.MyTimelines;

/// <summary>
/// One started server with an admin, a plain user, an owner with a server tag timeline ("tags-1")
/// and a user timeline ("user-1"), and an owner with only a user timeline ("user-2").
/// </summary>
public class MyTimelinesServer : ServerFactory
{
    private static readonly DateTime T0 = new(2025, 1, 6, 8, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Resolving from Services starts the server, so users and timelines are written into its own
    /// databases before any test runs. Only "one" owns a ServerTag timeline.
    /// </summary>
    public MyTimelinesServer()
    {
        var users = Services.GetRequiredService<IUserDatabase>();
        ServerUser Save(string name, bool isAdmin) => users.SaveAsync(new ServerUser
        {
            UserType = "CyveTor", UserKey = name, Username = name, Token = TripleDesCipher.EncryptText(name + "-token"), IsAdmin = isAdmin
        }).GetAwaiter().GetResult();
        Save("admin", true);
        Save("plain", false);
        var one = Save("one", false);
        var two = Save("two", false);

        using var db = Services.GetRequiredService<IDbContextFactory<ServerDbContext>>().CreateDbContext();
        // user-1 holds groups A and B and one activity with no group, one hour each. tags-1
        // already holds A.
        db.Timelines.AddRange(
            Timeline("tags-1", one.Id, "ServerTag", Activity(0, "A")),
            Timeline("user-1", one.Id, "User", Activity(0, "A"), Activity(1, "B"), Activity(2, null)),
            Timeline("user-2", two.Id, "User", Activity(0, "A")));
        db.SaveChanges();
    }

    /// <summary>
    /// Every timeline starts at change id 5, so a merge that saves the target shows up as 6.
    /// </summary>
    private static Timeline Timeline(string key, int userId, string type, params TimelineActivity[] activities) => new()
    {
        Key = key, UserId = userId, Type = type, DisplayName = key, Version = "1", CurrentChangeId = 5, UpdatedUtcTime = T0, Activities = [.. activities]
    };

    private static TimelineActivity Activity(int hour, string? group) => new()
    {
        StartUtcTime = T0.AddHours(hour), EndUtcTime = T0.AddHours(hour + 1), Name = "work", Group = group
    };
}

public class MyTimelinesTests(MyTimelinesServer server) : IClassFixture<MyTimelinesServer>
{
    [Fact]
    public async Task AdminListsTimelinesThenMergesOneIntoTheOwnersServerTagTimeline()
    {
        var admin = server.CreateClient("admin-token");

        // Rows are keyed by timeline key for the lookups below.
        var rows = JArray.Parse(await admin.GetStringAsync("ui-api/mytimelines")).ToDictionary(r => (string)r["timelineKey"]!);
        Assert.Equal("one", (string)rows["user-1"]["username"]!);
        // A ServerTag timeline can be neither deleted nor merged. user-1 can be merged because its
        // owner has a ServerTag timeline, while user-2's owner has none.
        Assert.Equal((false, false), ((bool)rows["tags-1"]["canDelete"]!, (bool)rows["tags-1"]["canMerge"]!));
        Assert.Equal((true, true), ((bool)rows["user-1"]["canDelete"]!, (bool)rows["user-1"]["canMerge"]!));
        Assert.Equal((true, false), ((bool)rows["user-2"]["canDelete"]!, (bool)rows["user-2"]["canMerge"]!));

        var response = await admin.PostAsync("ui-api/mytimelines/merge?timelineKey=user-1", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        await using var db = await server.Services.GetRequiredService<IDbContextFactory<ServerDbContext>>().CreateDbContextAsync();
        var target = await db.Timelines.Include(t => t.Activities).SingleAsync(t => t.Key == "tags-1");
        // The tag the target held already is not doubled, and the activity without a group is no tag.
        Assert.Equal(["A", "B"], target.Activities.OrderBy(a => a.StartUtcTime).Select(a => a.Group));
        Assert.Equal(6, target.CurrentChangeId);
        Assert.False(await db.Timelines.AnyAsync(t => t.Key == "user-1"));
    }

    /// <summary>
    /// plain is refused both listing and merging. For the admin, an unknown key gives 404. user-2
    /// has no target to merge into and tags-1 is itself the target, so both give 400.
    /// </summary>
    [Theory]
    [InlineData("plain-token", null, HttpStatusCode.Forbidden)]
    [InlineData("plain-token", "user-2", HttpStatusCode.Forbidden)]
    [InlineData("admin-token", "missing", HttpStatusCode.NotFound)]
    [InlineData("admin-token", "user-2", HttpStatusCode.BadRequest)]
    [InlineData("admin-token", "tags-1", HttpStatusCode.BadRequest)]
    public async Task RefusedCallsChangeNothing(string token, string? mergeKey, HttpStatusCode expected)
    {
        var client = server.CreateClient(token);

        var response = mergeKey == null
            ? await client.GetAsync("ui-api/mytimelines")
            : await client.PostAsync($"ui-api/mytimelines/merge?timelineKey={mergeKey}", null);

        Assert.Equal(expected, response.StatusCode);
        await using var db = await server.Services.GetRequiredService<IDbContextFactory<ServerDbContext>>().CreateDbContextAsync();
        Assert.True(await db.Timelines.AnyAsync(t => t.Key == "user-2") && await db.Timelines.AnyAsync(t => t.Key == "tags-1"));
    }
}
