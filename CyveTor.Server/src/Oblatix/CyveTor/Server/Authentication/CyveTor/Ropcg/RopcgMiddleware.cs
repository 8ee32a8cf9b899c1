/*
 * Serves a password-grant token endpoint as middleware. Requests to any other path go on down the
 * pipeline, unless the effective authentication type is "MultiMethod" and the caller is an old
 * client, which gets a 403. Token requests must be form POSTs with grant_type "password" and a
 * non-empty username and password. On success the user's stored, encrypted token is decrypted and
 * returned as JSON; each failure gets a 400 with an OAuth-style error code.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ClientEnvironmentHandling;
using Oblatix.CyveTor.Server.ExceptionHandling;
using Oblatix.CyveTor.Server.Mime;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Authentication;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.Authentication.CyveTor.Ropcg;

public class RopcgMiddleware
{
  private readonly RequestDelegate _next;
  private readonly RopcgOptions _options;

  public RopcgMiddleware(RequestDelegate next, IOptions<RopcgOptions> options)
  {
    _next = next;
    _options = options.Value;
  }

  public async Task Invoke(
    HttpContext context,
    IUserDatabase userDatabase,
    PasswordHasher passwordHasher,
    PasswordRehasher passwordRehasher,
    IEffectiveAuthenticationTypeReader effectiveAuthenticationTypeReader)
  {
    // Ordinal comparison, so "/Token" does not match a configured "/token".
    bool isTokenPath = context.Request.Path.Equals(_options.TokenPath, StringComparison.Ordinal);

    // Under "MultiMethod", both token requests and old-client requests on any path are refused,
    // before the path check below.
    if (effectiveAuthenticationTypeReader.Value == "MultiMethod" && (isTokenPath || IsOldClientRequest(context)))
    {
      context.Response.StatusCode = 403;
      await context.WriteResultAsync(new ObjectResult(new ErrorResponse(AuthenticationErrorCodes.ClientUpgradeRequired)));
      return;
    }

    if (!isTokenPath)
    {
      await _next(context);
      return;
    }

    // The method check is case-sensitive, so "post" is rejected as invalid_request.
    if (!context.Request.Method.Equals("POST") || !context.Request.HasFormContentType)
    {
      await WriteResponseAsync(context, 400, new RopcgResponse { Error = "invalid_request" }, CancellationToken.None);
      return;
    }

    // A missing grant_type casts to null and is reported as unsupported_grant_type.
    if ((string?)context.Request.Form["grant_type"] != "password")
    {
      await WriteResponseAsync(context, 400, new RopcgResponse { Error = "unsupported_grant_type" }, CancellationToken.None);
      return;
    }

    string? username = (string?)context.Request.Form["username"];
    string? password = (string?)context.Request.Form["password"];

    if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
    {
      await WriteResponseAsync(context, 400, new RopcgResponse { Error = "invalid_request" }, CancellationToken.None);
      return;
    }

    // Item1 is the success flag and Item2 the plaintext token; unknown user, locked account, wrong
    // password and missing token all give the same invalid_grant.
    var result = await TryAuthenticateAsync(username, password, userDatabase, passwordHasher, passwordRehasher, CancellationToken.None);

    if (!result.Item1)
    {
      await WriteResponseAsync(context, 400, new RopcgResponse { Error = "invalid_grant" }, CancellationToken.None);
      return;
    }

    await WriteResponseAsync(context, 200, new RopcgResponse { Token = result.Item2 }, CancellationToken.None);
  }

  private static bool IsOldClientRequest(HttpContext context) => CyveTorClientRules.IsCyveTorClientWithoutMultiMethodSupport(context.GetClientEnvironment());

  private async Task WriteResponseAsync(HttpContext context, int statusCode, object response, CancellationToken cancellationToken)
  {
    using var _ = Shared.Profiling.Profiler.Task("RopcgMiddleware.WriteResponse");
    // Every reply from this endpoint, including successes, carries "WWW-Authenticate: Bearer".
    context.Response.Headers.Append(Microsoft.Net.Http.Headers.HeaderNames.WWWAuthenticate, "Bearer");
    context.Response.Headers.Append(Microsoft.Net.Http.Headers.HeaderNames.ContentType, Shared.Http.MediaTypes.ApplicationJson);
    context.Response.StatusCode = statusCode;
    // Null fields of the response are omitted by its attributes, so a 400 body holds only "error".
    await context.Response.WriteAsync(JsonConvert.SerializeObject(response, new JsonSerializerSettings { Formatting = Formatting.Indented }), cancellationToken);
  }

  private async Task<Tuple<bool, string>> TryAuthenticateAsync(
    string username,
    string password,
    IUserDatabase userDatabase,
    PasswordHasher passwordHasher,
    PasswordRehasher passwordRehasher,
    CancellationToken cancellationToken)
  {
    const bool success = true;
    const bool failure = false;
    const string? nullToken = null;

    // result.Item1 success indication
    // result.Item2 token
    var result = Tuple.Create(failure, nullToken);

    // The username is lowercased before lookup, so "Alice" and "alice" find the same user;
    // SingleOrDefault throws if the query returns more than one user.
    ServerUser[] users = await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", username.ToLower()), cancellationToken);
    ServerUser? user = users.SingleOrDefault();

    if (user == null)
    {
      return result;
    }

    // A set lock secret or a missing password hash ends authentication before any hash check.
    if (user.LockSecret is not null || user.Password is null)
    {
      return result;
    }

    var passwordVerificationResult = passwordHasher.VerifyHashedPassword(user.Password, password);

    if (passwordVerificationResult == Microsoft.AspNetCore.Identity.PasswordVerificationResult.Failed)
    {
      return result;
    }

    // Checked before rehashing, so a user with a correct password but no stored token is never
    // rehashed.
    if (string.IsNullOrEmpty(user.Token))
    {
      return result;
    }

    // A legacy hash is upgraded only after the password is verified and a token is known to exist.
    if (passwordVerificationResult == Microsoft.AspNetCore.Identity.PasswordVerificationResult.SuccessRehashNeeded)
    {
      await passwordRehasher.RehashLegacyUserAsync(user, password, cancellationToken).ConfigureAwait(false);
    }

    string token = TripleDesCipher.DecryptText(user.Token);

    result = Tuple.Create(success, token);

    return result;
  }
}
