/*
 * Tests the setup API on a fresh server for each test, since xUnit creates a new instance per test
 * and Dispose stops its server. StoreDeploymentAsync writes deployment content into the global app
 * settings. The GET, POST and checkUser endpoints then answer from those settings.
 */
using System.Net;
using System.Net.Http.Json;
using Autofac;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;
using static CyveTor.Server.Tests.Licence.LicenceApiTests;

namespace CyveTor.Server.Tests.Setup;

public class SetupApiTests : IDisposable
{
    private readonly ServerFactory _server = new();

    private async Task StoreDeploymentAsync(string? url)
    {
        // The update takes effect only through CommitAsync, and the using disposes the updater
        // afterwards.
        using var updater = await _server.Container.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        updater.Update(DeploymentContentSnapshotExtensions.DeploymentContentKey, new DeploymentFileDto { Server = new SettingsServer { Url = url, Password = "secret" } });
        await updater.CommitAsync();
    }

    [Fact]
    public async Task GetAnswersTheStoredDeploymentContentToAdminsOnly()
    {
        var admin = await CallerAsync(_server, "admin", true);
        var user = await CallerAsync(_server, "user", false);

        // Before any deployment content is stored, GET answers 404 even to an admin.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("ui-api/setup")).StatusCode);
        await StoreDeploymentAsync("https://tracker.example");

        var content = JObject.Parse(await admin.GetStringAsync("ui-api/setup"));
        Assert.Equal("https://tracker.example", (string?)content["server"]!["url"]);
        // The admin gets the stored password back unchanged.
        Assert.Equal("secret", (string?)content["server"]!["password"]);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("ui-api/setup")).StatusCode);
    }

    /// <summary>
    /// With nothing stored, the file points at the test server's own base address, and a stored URL
    /// is used as it is. The file never carries a username and forbids clients to override it.
    /// </summary>
    [Theory]
    [InlineData(null, "http://localhost")]
    [InlineData("https://tracker.example", "https://tracker.example")]
    public async Task PostDownloadsTheSettingsFileThatClientsMayNotOverride(string? storedUrl, string expectedUrl)
    {
        var admin = await CallerAsync(_server, "admin", true);
        if (storedUrl != null)
        {
            await StoreDeploymentAsync(storedUrl);
        }

        var response = await admin.PostAsync("ui-api/setup", null);

        Assert.Equal("attachment; filename=CyveTorTrackerSettings.json", response.Content.Headers.ContentDisposition!.ToString());
        var file = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal("forbid", (string?)file["_override"]);
        Assert.Equal(expectedUrl, (string?)file["server"]!["url"]);
        Assert.Null(file["server"]!["username"]);
    }

    [Fact]
    public async Task CheckUserTellsWhetherACyveTorUserCanSignIn()
    {
        var admin = await CallerAsync(_server, "admin", true);
        var users = _server.Container.Resolve<IUserDatabase>();
        // carol is saved twice, and only bob carries a lock secret.
        foreach (var (key, locked) in new[] { ("alice", false), ("bob", true), ("carol", false), ("carol", false) })
        {
            await users.SaveAsync(new ServerUser { UserType = "CyveTor", UserKey = key, LockSecret = locked ? "lock" : null });
        }

        // The lookup ignores case, so Alice finds alice. A locked account needs a new password,
        // and a duplicated, unknown or empty name is Invalid. The answer is a JSON string, hence
        // the quotes.
        foreach (var (name, expected) in new[] { ("Alice", "Ok"), ("bob", "NeedNewPassword"), ("carol", "Invalid"), ("nobody", "Invalid"), ("", "Invalid") })
        {
            var response = await admin.PostAsJsonAsync("ui-api/setup/checkUser", new { clientUsername = name });
            Assert.Equal($"\"{expected}\"", await response.Content.ReadAsStringAsync());
        }
    }

    [Fact]
    public async Task CheckUserIsNotFoundUnderMultiMethodSignIn()
    {
        using var server = new ServerFactory();
        // Set before anything uses the new server, so that it starts with MultiMethod sign-in.
        server.Settings["AuthenticationType"] = "MultiMethod";
        var admin = await CallerAsync(server, "admin", true);

        var response = await admin.PostAsJsonAsync("ui-api/setup/checkUser", new { clientUsername = "alice" });

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    public void Dispose() => _server.Dispose();
}
