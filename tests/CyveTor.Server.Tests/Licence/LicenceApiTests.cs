/*
 * Calls the licence endpoints over HTTP as an admin or a non-admin made by CallerAsync. It checks
 * status codes and check answers, and that the global "clientSettings" entry stays unset.
 */
using System.Net;
using System.Net.Http.Json;
using Autofac;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests.Licence;

public class LicenceApiTests : IDisposable
{
    /// <summary>
    /// A new server is started for each test and stopped in Dispose.
    /// </summary>
    private readonly ServerFactory _server = new();

    /// <summary>
    /// Puts a CyveTor user with the bearer token "NAME-token" into the started server's users.
    /// </summary>
    internal static async Task<HttpClient> CallerAsync(ServerFactory server, string name, bool isAdmin)
    {
        var users = server.Container.Resolve<IUserDatabase>();
        await users.SaveAsync(new ServerUser { UserType = "CyveTor", UserKey = name, Username = name, Token = TripleDesCipher.EncryptText(name + "-token"), IsAdmin = isAdmin });
        // The client sends the token in clear, while the user record holds it encrypted.
        return server.CreateClient(name + "-token");
    }

    /// <summary>
    /// Null when nothing is stored under "clientSettings".
    /// </summary>
    private string? StoredClientSettings => _server.Container.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().GetJson("clientSettings");

    [Fact]
    public async Task AdminReadsNoLicenceAndEveryKeyIsRefused()
    {
        var admin = await CallerAsync(_server, "admin", true);

        var get = await admin.GetAsync("ui-api/license");
        Assert.Equal(HttpStatusCode.NoContent, get.StatusCode);

        // A key in dash-separated groups and an empty key both get the answer "Invalid".
        foreach (var key in new[] { "ABCDE-FGHIJ-KLMNO-PQRST", "" })
        {
            var check = JObject.Parse(await admin.GetStringAsync($"ui-api/license/check?licenseName=acme&licenseKey={key}"));
            Assert.Equal("Invalid", (string?)check["errorMessage"]);
        }
    }

    [Fact]
    public async Task NonAdminGetsNothingAndMayNotApply()
    {
        var user = await CallerAsync(_server, "user", false);

        Assert.Equal(HttpStatusCode.NoContent, (await user.GetAsync("ui-api/license")).StatusCode);
        var check = JObject.Parse(await user.GetStringAsync("ui-api/license/check?licenseName=acme&licenseKey=ABCDE-FGHIJ"));
        // For a non-admin, every property of the check answer is null, not just the error.
        Assert.All(check.Properties(), p => Assert.Equal(JTokenType.Null, p.Value.Type));
        var post = await user.PostAsJsonAsync("ui-api/license", new { licenseType = "trial" });
        Assert.Equal(HttpStatusCode.Forbidden, post.StatusCode);
        Assert.Null(StoredClientSettings);
    }

    /// <summary>
    /// The types "trial" and "license" answer 500 and any other type answers 200. Every case leaves
    /// clientSettings unset.
    /// </summary>
    [Theory]
    [InlineData("trial", HttpStatusCode.InternalServerError)]
    [InlineData("license", HttpStatusCode.InternalServerError)]
    [InlineData("other", HttpStatusCode.OK)]
    public async Task ApplyingStopsAtTheHiddenKeyTextAndWritesNothing(string licenseType, HttpStatusCode expected)
    {
        var admin = await CallerAsync(_server, "admin", true);

        var post = await admin.PostAsJsonAsync("ui-api/license", new { licenseType, licenseName = "acme", licenseKey = "ABCDE-FGHIJ" });

        Assert.Equal(expected, post.StatusCode);
        Assert.Null(StoredClientSettings);
    }

    public void Dispose() => _server.Dispose();
}
