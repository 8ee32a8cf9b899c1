/*
 * Tests password sign-in at /token and the answers to unauthenticated requests, mostly against one
 * ServerFactory shared by the class, whose owner account comes from its settings. PostAsync posts
 * a body to /token and parses the JSON reply. The MultiMethod test starts its own server, so the
 * setting can be in place before that server starts.
 */
using System.Net;
using System.Text;
using Autofac;
using Microsoft.AspNetCore.Identity;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests.SignIn;

public class SignInTests(ServerFactory server) : IClassFixture<ServerFactory>
{
    private static StringContent Form(string form) => new(form, Encoding.UTF8, "application/x-www-form-urlencoded");

    private static async Task<(HttpStatusCode, JObject)> PostAsync(HttpClient client, HttpContent content)
    {
        var response = await client.PostAsync("/token", content);
        return (response.StatusCode, JObject.Parse(await response.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task OwnerSignsIn()
    {
        // The username matches ignoring case, and the returned token is the owner's stored token,
        // decrypted.
        var (status, body) = await PostAsync(server.CreateClient(), Form("grant_type=password&username=Owner&password=owner-password"));

        var owner = (await server.Container.Resolve<IUserDatabase>().GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", "owner"))).Single();
        Assert.Equal((HttpStatusCode.OK, TripleDesCipher.DecryptText(owner.Token!)), (status, (string?)body["token"]));
    }

    /// <summary>
    /// A wrong password and an unknown user both give invalid_grant. A missing password or a JSON
    /// body gives invalid_request. Any grant other than password is unsupported.
    /// </summary>
    [Theory]
    [InlineData("grant_type=password&username=owner&password=wrong", "invalid_grant")]
    [InlineData("grant_type=password&username=nobody&password=x", "invalid_grant")]
    [InlineData("grant_type=password&username=owner", "invalid_request")]
    [InlineData("grant_type=client_credentials&username=owner&password=owner-password", "unsupported_grant_type")]
    [InlineData(null, "invalid_request")]
    public async Task SignInIsRefused(string? form, string error)
    {
        var content = form == null ? new StringContent("{}", Encoding.UTF8, "application/json") : Form(form);

        var (status, body) = await PostAsync(server.CreateClient(), content);

        Assert.Equal((HttpStatusCode.BadRequest, error), (status, (string?)body["error"]));
    }

    [Fact]
    public async Task LegacyHashIsRehashedAndLockedAccountIsRefused()
    {
        using var scope = server.Container.BeginLifetimeScope();
        var users = scope.Resolve<IUserService>();
        var database = scope.Resolve<IUserDatabase>();
        // Builds a user with a token and then stores an Argon2 hash as the password.
        await users.CreateUserAsync(new CyveTorUser("legacy", lockSecret: "old-secret") { Email = "legacy@example.com" }, default);
        var withToken = await users.ResetPasswordHardAsync(new CyveTorUser("legacy", password: "x", token: "legacy-token", cookieSecret: "c"), default);
        await database.SaveAsync(withToken with { Password = "old-secret".Argon2Hash() });

        // Signing in with the Argon2 password succeeds, and afterwards the stored hash verifies
        // with PasswordHasher, so sign-in rehashed it.
        var (status, body) = await PostAsync(server.CreateClient(), Form("grant_type=password&username=legacy&password=old-secret"));
        Assert.Equal((HttpStatusCode.OK, "legacy-token"), (status, (string?)body["token"]));
        var stored = (await database.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", "legacy"))).Single();
        Assert.Equal(PasswordVerificationResult.Success, scope.Resolve<PasswordHasher>().VerifyHashedPassword(stored.Password!, "old-secret"));

        // Once the account is locked, even the right password is refused.
        await users.LockUserAsync(new CyveTorUser("legacy", lockSecret: "L"), default);
        Assert.Equal("invalid_grant", (string?)(await PostAsync(server.CreateClient(), Form("grant_type=password&username=legacy&password=old-secret"))).Item2["error"]);
    }

    /// <summary>
    /// The reply takes the first type in the Accept line, and its body carries a single link to
    /// /token.
    /// </summary>
    [Theory]
    [InlineData("text/json", "text/json")]
    [InlineData("application/json, text/json", "application/json")]
    public async Task UnauthorizedAnswerLinksTheTokenPath(string accept, string contentType)
    {
        // Sent as one header line, the way a browser or curl sends it.
        var context = await server.Server.SendAsync(c =>
        {
            c.Request.Method = "GET";
            c.Request.Path = "/ui-api/license";
            c.Request.Headers.Accept = accept;
        });

        Assert.Equal((401, contentType), (context.Response.StatusCode, context.Response.ContentType!.Split(';')[0]));
        var link = Assert.Single(JObject.Parse(await new StreamReader(context.Response.Body).ReadToEndAsync())["links"]!);
        Assert.Equal(("cyvetor/token", "/token"), ((string?)link["rel"], (string?)link["href"]));
    }

    [Fact]
    public async Task MultiMethodRefusesTheTokenPathAndOldClients()
    {
        using var multiMethod = new ServerFactory();
        multiMethod.Settings["AuthenticationType"] = "MultiMethod";
        var client = multiMethod.CreateClient();

        // Under MultiMethod, /token answers 403 with client_upgrade_required. A request with an
        // old client's user agent is refused with 403 as well.
        var (status, body) = await PostAsync(client, Form("grant_type=password&username=owner&password=owner-password"));
        var oldClient = new HttpRequestMessage(HttpMethod.Get, "/anything");
        oldClient.Headers.UserAgent.ParseAdd("CyveTor/5.0");

        Assert.Equal((HttpStatusCode.Forbidden, "client_upgrade_required"), (status, (string?)body["error"]));
        Assert.Equal(HttpStatusCode.Forbidden, (await client.SendAsync(oldClient)).StatusCode);
    }
}
