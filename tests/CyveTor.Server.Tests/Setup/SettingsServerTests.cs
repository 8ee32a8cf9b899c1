/*
 * Checks the conversions between the legacy server settings and the JSON server shape in both
 * directions. It also checks how a server timeline matches a schema name and a home.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;
using Oblatix.CyveTor.Shared.UserSettings.Dto;

namespace CyveTor.Server.Tests.Setup;

public class SettingsServerTests
{
    private static readonly CyveTorSettingsServer Legacy = new()
    {
        Url = "https://tracker.example", Username = "u", Password = "p", PublishScreenshots = true,
        PublishedTimelines = [new() { TimelineType = "User", TimelineHome = null }, new() { TimelineType = "Tag", TimelineHome = "server" }]
    };

    /// <summary>
    /// A publish interval of 30 carries over as the sync interval, while 60 and null both leave it
    /// null. The URL becomes the Id, and converting null back gives null.
    /// </summary>
    [Theory]
    [InlineData(30, 30)]
    [InlineData(60, null)]
    [InlineData(null, null)]
    public void LegacyServerConvertsToTheJsonShapeAndBack(int? publishInterval, int? expectedSyncInterval)
    {
        var server = SettingsServer.CreateServerDtoFromLegacy(Legacy, publishInterval);

        Assert.Equal(("https://tracker.example", "Windows", expectedSyncInterval), (server.Id, server.AuthenticationType, server.SyncInterval));
        Assert.Equal([("User", null), ("Tag", "server")], server.Timelines!.Select(t => (t.SchemaName, t.Home)));

        var back = SettingsServer.CreateCyveTorSettingsServerFromJsonServer(server)!;
        Assert.Equal((Legacy.Url, Legacy.Username, Legacy.Password, true), (back.Url, back.Username, back.Password, back.PublishScreenshots));
        Assert.Equal([("User", null), ("Tag", "server")], back.PublishedTimelines!.Select(t => (t.TimelineType, t.TimelineHome)));
        Assert.Null(SettingsServer.CreateCyveTorSettingsServerFromJsonServer(null));
    }

    /// <summary>
    /// Names match ignoring case, and a null home matches. A different home or a different schema
    /// does not match.
    /// </summary>
    [Theory]
    [InlineData("Foo", null, true)]
    [InlineData("FOO", "Device", true)]
    [InlineData("foo", "server", false)]
    [InlineData("bar", "device", false)]
    public void TimelineIncludesItsSchemaAndHomeIgnoringCase(string schemaName, string? home, bool expected)
    {
        Assert.Equal(expected, new SettingsServerTimeline("foo", "device").Includes(schemaName, home));
    }
}
