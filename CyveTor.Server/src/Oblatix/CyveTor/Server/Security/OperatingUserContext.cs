/*
 * Who the current work runs as: a signed-in user, or the system itself, which may do every
 * operation.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public record OperatingUserContext(ServerUser? User, bool IsSystem, UserContextSource Source)
{
    public bool IsAdmin => IsSystem || User?.IsAdmin == true;

    public static OperatingUserContext CreateSystem(UserContextSource source) => new(null, true, source);
}
