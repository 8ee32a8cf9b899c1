/*
 * Exercises the server's MCP tools over streamable HTTP against one in-process server that the
 * Data fixture seeds once for the whole class. Each call goes through CallAsync, which opens a new
 * client with the user's bearer token and sends the JSON request as the tool's single "request"
 * argument. Structured fails the test on an error result and otherwise returns the structured
 * content. All tests share the data, so deletions are made only on w's settings, and u's settings
 * stay as stored for the other tests.
 */
using System.Text.Json;
using Autofac;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.Entities;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests.Mcp;

/// <summary>
/// MCP client sessions against the started server: user u has auto tags and overlapping activities,
/// v has no timelines, w has auto tags to delete, x is an admin.
/// </summary>
public class McpToolsTests(McpToolsTests.Data data) : IClassFixture<McpToolsTests.Data>
{
    /// <summary>
    /// Stored for both u and w. a1 is enabled and applies to PSY, a2 is enabled without such a
    /// list, and a3 is disabled. The extra "keep" property lets the tests check that export returns
    /// the text exactly and that a deletion keeps properties outside autoTags.
    /// </summary>
    private const string Settings = """{"autoTags":[{"id":"a1","name":"PSY, Marketing","notes":"Client A","isEnabled":true,"applyToTheseAutoTags":["PSY"],"rules":[{"x":1}]},{"id":"a2","name":"Sales","isEnabled":true},{"id":"a3","name":"Marketing team","isEnabled":false}],"keep":1}""";

    public class Data : IDisposable
    {
        public ServerFactory Server { get; } = new();

        public Data()
        {
            var users = Server.Container.Resolve<IUserDatabase>();
            // Ids come back in the order u, v, w, x, so ids[0] is u and ids[2] is w. Each stored
            // token is the encrypted form of the key plus "-token", which is the plain value
            // CallAsync sends.
            var ids = new[] { "u", "v", "w", "x" }.Select(k => users.SaveAsync(new ServerUser { UserType = "CyveTor", UserKey = k, Username = k, IsAdmin = k == "x", Token = TripleDesCipher.EncryptText(k + "-token") }).Result.Id).ToArray();
            using var db = Server.Container.Resolve<IDbContextFactory<ServerDbContext>>().CreateDbContext();
            var day = new DateTime(2025, 3, 3, 0, 0, 0, DateTimeKind.Utc);
            // Offsets are hours after midnight of the seeded day, so At(9.5, 10.5, ...) runs from
            // 09:30 to 10:30 UTC.
            TimelineActivity At(double from, double to, string name, string group) => new() { StartUtcTime = day.AddHours(from), EndUtcTime = day.AddHours(to), Name = name, Group = group };
            db.Timelines.AddRange(
                new Timeline { Key = "u-auto", UserId = ids[0], Type = "AutoTag", Settings = Settings },
                new Timeline { Key = "u-user", UserId = ids[0], Type = "User", Activities = [At(9, 10, "Word", "Office"), At(10, 11, "Mail", "Office")] },
                new Timeline { Key = "u-tag", UserId = ids[0], Type = "Tag", Activities = [At(9.5, 10.5, "Project X", null), At(13, 14, "Later", null)] },
                new Timeline { Key = "w-auto", UserId = ids[2], Type = "AutoTag", Settings = Settings });
            db.SaveChanges();
        }

        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// A new client is built for every call, so no MCP session carries over between calls or users.
    /// A request of "{}" sends an empty request object.
    /// </summary>
    private async Task<CallToolResult> CallAsync(string user, string tool, string requestJson = "{}")
    {
        await using var client = await McpClient.CreateAsync(new HttpClientTransport(
            new HttpClientTransportOptions { Endpoint = new Uri("http://localhost/mcp"), TransportMode = HttpTransportMode.StreamableHttp },
            data.Server.CreateClient(user + "-token"), ownsHttpClient: true));
        return await client.CallToolAsync(tool, new Dictionary<string, object?> { ["request"] = JsonDocument.Parse(requestJson).RootElement });
    }

    private static JsonElement Structured(CallToolResult result)
    {
        Assert.True(result.IsError != true, string.Join(" ", result.Content.OfType<TextContentBlock>().Select(c => c.Text)));
        return (JsonElement)result.StructuredContent!;
    }

    [Fact]
    public async Task ToolsListShowsTheFive_ToSignedInUsersOnly()
    {
        // Without an Authorization header the endpoint must answer 401 before any MCP handshake.
        var withoutToken = await data.Server.CreateClient(token: null).PostAsync("/mcp", new StringContent("{}", System.Text.Encoding.UTF8, "application/json"));
        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, withoutToken.StatusCode);

        await using var client = await McpClient.CreateAsync(new HttpClientTransport(
            new HttpClientTransportOptions { Endpoint = new Uri("http://localhost/mcp"), TransportMode = HttpTransportMode.StreamableHttp },
            data.Server.CreateClient("u-token"), ownsHttpClient: true));

        var tools = await client.ListToolsAsync();

        Assert.Equal(["delete_auto_tag", "export_auto_tag_settings", "get_auto_tags", "get_auto_tags_docs", "get_combined_activities"], tools.Select(t => t.Name).Order());
    }

    /// <summary>
    /// Traced against Settings: the unknown id a9 is dropped without an error. The lowercased name
    /// matches "PSY, Marketing" and also the disabled "Marketing team". Ids and filter combine, and
    /// of a1 and a2 only a1 is both enabled and lists PSY. The two broken filters must come back as
    /// error results.
    /// </summary>
    [Theory]
    [InlineData("{}", "a1,a2,a3")]
    [InlineData("""{"autoTagIds":["a2","a9"]}""", "a2")]
    [InlineData("""{"filter":"contains(tolower(name), 'marketing')"}""", "a1,a3")]
    [InlineData("""{"autoTagIds":["a1","a2"],"filter":"isEnabled and applyToTheseAutoTags/any(n: tolower(n) eq 'psy')"}""", "a1")]
    [InlineData("""{"filter":"name eq"}""", null)]
    [InlineData("""{"filter":"rules/any()"}""", null)]
    public async Task GetAutoTagsFiltersByIdsAndOData(string requestJson, string? expectedIds)
    {
        var result = await CallAsync("u", "get_auto_tags", requestJson);

        if (expectedIds == null)
        {
            Assert.True(result.IsError);
            return;
        }
        var autoTags = Structured(result).GetProperty("autoTags").EnumerateArray().ToArray();
        Assert.Equal(expectedIds, string.Join(",", autoTags.Select(a => a.GetProperty("id").GetString())));
    }

    [Fact]
    public async Task DocsAndExportAnswerFromTheServer()
    {
        Assert.Contains("applyToTheseAutoTags", Structured(await CallAsync("u", "get_auto_tags_docs")).GetProperty("documentation").GetString());
        // v has no auto tag timeline, so the property is left out rather than set to empty.
        Assert.Equal(Settings, Structured(await CallAsync("u", "export_auto_tag_settings")).GetProperty("autoTagSettings").GetString());
        Assert.False(Structured(await CallAsync("v", "export_auto_tag_settings")).TryGetProperty("autoTagSettings", out _));
    }

    [Fact]
    public async Task DeleteRemovesOneAutoTagAndSavesAndAnUnknownIdIsAnError()
    {
        Assert.NotEqual(true, (await CallAsync("w", "delete_auto_tag", """{"autoTagId":"a1"}""")).IsError);

        // After a1 is deleted, a2 and a3 remain in order and "keep" is untouched. A second delete
        // of a1 fails, and so does any delete for v, who has no settings.
        var settings = JsonDocument.Parse(Structured(await CallAsync("w", "export_auto_tag_settings")).GetProperty("autoTagSettings").GetString()!).RootElement;
        Assert.Equal(["a2", "a3"], settings.GetProperty("autoTags").EnumerateArray().Select(a => a.GetProperty("id").GetString()));
        Assert.Equal(1, settings.GetProperty("keep").GetInt32());
        Assert.True((await CallAsync("w", "delete_auto_tag", """{"autoTagId":"a1"}""")).IsError);
        Assert.True((await CallAsync("v", "delete_auto_tag", """{"autoTagId":"a2"}""")).IsError);
    }

    [Fact]
    public async Task CombinedActivitiesMergeOverlappingActivitiesOfTheUsersTimelines()
    {
        var result = Structured(await CallAsync("u", "get_combined_activities", """{"startTime":"2025-03-03T09:15:00Z","endTime":"2025-03-03T12:00:00Z"}"""));

        var rows = result.GetProperty("combinedActivities").GetProperty("rows").EnumerateArray().Select(r => r.EnumerateArray().ToArray()).ToArray();
        var activities = result.GetProperty("activities").GetProperty("rows").EnumerateArray().ToDictionary(r => r[0].GetInt32(), r => r[1].GetString());
        // Word 09-10, Mail 10-11 and Project X 09:30-10:30 are clipped to the window and split at
        // 09:15, 09:30, 10:00, 10:30 and 11:00. That gives four blocks, each naming the activities
        // it overlaps; Later at 13:00 falls outside the window.
        Assert.Equal(["09:15-09:30 Word", "09:30-10:00 Word+Project X", "10:00-10:30 Mail+Project X", "10:30-11:00 Mail"],
            rows.Select(r => $"{r[0].GetDateTime():HH:mm}-{r[1].GetDateTime():HH:mm} {string.Join("+", r[2].EnumerateArray().Select(a => activities[a.GetInt32()]))}"));
        Assert.Equal(2, result.GetProperty("timelines").GetProperty("rows").GetArrayLength());
        // Only Office appears, because the tag activities have no group.
        Assert.Equal("[[1,\"Office\",\"Office\",\"User\"]]", result.GetProperty("groups").GetProperty("rows").GetRawText());
    }

    /// <summary>
    /// Each expectation reads "&lt;blocks&gt; blocks, &lt;activity fields or no details&gt;[,
    /// note]". Limited to u-tag, only Project X lies in the window. v may not read u's activities,
    /// while the admin x may, and an unknown user is an error even for x.
    /// </summary>
    [Theory]
    [InlineData("u", """{"timelineKeys":["u-tag"],"fields":["screenshots.time"]}""", "1 blocks, no details, note")]
    [InlineData("u", """{"fields":["activities.name"]}""", "4 blocks, ref name groupRef timelineRef")]
    [InlineData("v", """{"userId":"u"}""", "error")]
    [InlineData("x", """{"userId":"u"}""", "4 blocks, ref name notes groupRef timelineRef")]
    [InlineData("x", """{"userId":"nobody"}""", "error")]
    public async Task CombinedActivitiesFollowTheTimelinesFieldsAndUser(string user, string arguments, string expected)
    {
        // Puts the fixed 09:00-12:00 window in front of the given properties. For "{}" the insert
        // leaves a trailing comma, which the second Replace removes.
        var json = arguments.Replace("{", """{"startTime":"2025-03-03T09:00:00Z","endTime":"2025-03-03T12:00:00Z",""").Replace(",}", "}");
        var result = await CallAsync(user, "get_combined_activities", json);

        if (result.IsError == true)
        {
            Assert.Equal("error", expected);
            return;
        }
        var content = Structured(result);
        var rows = content.GetProperty("combinedActivities").GetProperty("rows");
        var note = content.TryGetProperty("notes", out _) ? ", note" : "";
        // Details count only when the activities table exists and the blocks list their refs as an
        // array.
        var details = content.TryGetProperty("activities", out var activities) && rows[0][2].ValueKind == JsonValueKind.Array
            ? string.Join(" ", activities.GetProperty("fields").EnumerateArray().Select(f => f.GetString()))
            : "no details";
        Assert.Equal(expected, $"{rows.GetArrayLength()} blocks, {details}{note}");
    }
}
