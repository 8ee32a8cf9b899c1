/*
 * Makes the user context that work for a given user runs in.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public class UserContextFactory
{
    public Task<OperatingUserContext> CreateAsync(ServerUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(new OperatingUserContext(user, false, UserContextSource.Request));
}
