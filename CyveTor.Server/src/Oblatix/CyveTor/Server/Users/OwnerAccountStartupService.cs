/*
 * At the first start, when no user exists, makes the owner account from the settings
 * Owner:Username, Owner:Email and Owner:Password through UserService: creates the account, gives
 * it its password with a new token and cookie secret so that the owner can sign in, and makes it
 * admin. Missing settings are logged and no account is made.
 */
using Autofac;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public class OwnerAccountStartupService(
    ILifetimeScope lifetimeScope,
    IUserDatabase userDatabase,
    TokenGenerator tokenGenerator,
    IConfiguration configuration,
    ILogger<OwnerAccountStartupService> logger) : IStartupService
{
    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        var users = await userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigureAwait(false);
        if (users.Length > 0)
        {
            return StartupServiceStartResult.Success;
        }

        var username = configuration["Owner:Username"];
        var email = configuration["Owner:Email"];
        var password = configuration["Owner:Password"];
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            logger.LogWarning("No user exists and the settings Owner:Username, Owner:Email and Owner:Password are not all set, so no owner account is made.");
            return StartupServiceStartResult.Success;
        }

        await using var scope = lifetimeScope.BeginLifetimeScope();
        var userService = scope.Resolve<IUserService>();
        await userService.CreateUserAsync(new CyveTorUser(username, lockSecret: password) { Email = email }, cancellationToken).ConfigureAwait(false);
        var owner = await userService.ResetPasswordHardAsync(
            new CyveTorUser(username, password: password, token: tokenGenerator.Generate(), cookieSecret: tokenGenerator.Generate()),
            cancellationToken).ConfigureAwait(false);
        await userDatabase.SaveAsync(owner with { IsAdmin = true, Email = email }, cancellationToken).ConfigureAwait(false);
        logger.LogInformation("Owner account {Username} made", username);
        return StartupServiceStartResult.Success;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
