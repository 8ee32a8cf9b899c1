/*
 * Reads the signed-in user from the current user context.
 */
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public class UserAccessor : IUserAccessor
{
    public bool HasValue => UserContextScope.Current?.User != null;

    public ServerUser User => UserContextScope.Current?.User ?? throw new InvalidOperationException("No user is signed in.");
}
