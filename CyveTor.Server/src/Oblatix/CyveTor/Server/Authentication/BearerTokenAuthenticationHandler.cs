/*
 * Signs a request in by its bearer token: the user whose stored (encrypted) token matches, and who
 * is neither deleted, archived nor locked, becomes the request's user. A challenge answers 401
 * with WWW-Authenticate: Bearer.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Authentication;

/// <summary>
/// Each call works on its own database context from the factory, disposed once authentication
/// finishes, and only reads the users table.
/// </summary>
public class BearerTokenAuthenticationHandler(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder,
    IDbContextFactory<ServerDbContext> dbContextFactory)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "Bearer";

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string? authorization = Request.Headers[HeaderNames.Authorization];
        // A missing header, or one with another scheme, gives NoResult rather than Fail, so the
        // request is simply not authenticated by this handler; the prefix check ignores case, so
        // "bearer abc" also passes.
        if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return AuthenticateResult.NoResult();
        }

        // The token after the seven-character prefix is trimmed, so "Bearer  abc " becomes "abc",
        // then encrypted; the lookup compares ciphertexts, so a user is found only if EncryptText
        // gives the stored text for the same token.
        var encryptedToken = TripleDesCipher.EncryptText(authorization["Bearer ".Length..].Trim());
        await using var db = await dbContextFactory.CreateDbContextAsync(Context.RequestAborted).ConfigureAwait(false);
        // SingleOrDefaultAsync throws if two active users hold the same encrypted token, and any
        // lock secret keeps a user out.
        var user = await db.Users.AsNoTracking()
            .SingleOrDefaultAsync(u => u.Token == encryptedToken && !u.Deleted && !u.Archived && u.LockSecret == null, Context.RequestAborted)
            .ConfigureAwait(false);
        if (user == null)
        {
            return AuthenticateResult.Fail("Unknown token");
        }

        // The user is kept under its type in Context.Items, so later code in the same request can
        // use it without another query.
        Context.Items[typeof(ServerUser)] = user;
        // The principal carries only the user id, as its NameIdentifier claim.
        var identity = new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, user.UserId.ToString())], SchemeName);
        return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName));
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        // No body is written.
        Response.StatusCode = 401;
        Response.Headers.Append(HeaderNames.WWWAuthenticate, "Bearer");
        return Task.CompletedTask;
    }
}
