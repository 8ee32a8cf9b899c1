/*
 * Reads the caller's authorization token from the current user context; with no context, nothing
 * is authorized.
 */
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Security;

public class AuthorizationTokenAccessor : IAuthorizationTokenAccessor
{
    public AuthorizationToken Token => new(UserContextScope.Current?.IsAdmin == true);
}
