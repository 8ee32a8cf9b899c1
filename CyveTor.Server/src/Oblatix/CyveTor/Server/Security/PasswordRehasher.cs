/*
 * Stores a user's password again in the current hash form, after it was checked against an older
 * one.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public class PasswordRehasher(IUserDatabase userDatabase, PasswordHasher passwordHasher)
{
    public Task<ServerUser> RehashLegacyUserAsync(ServerUser user, string password, CancellationToken cancellationToken)
        => userDatabase.SaveAsync(user with { Password = passwordHasher.HashPassword(password) }, cancellationToken);
}
