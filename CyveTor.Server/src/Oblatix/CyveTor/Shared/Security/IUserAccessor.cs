/*
 * Gives the signed-in user of the current work, where there is one.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.Security;

public interface IUserAccessor
{
    bool HasValue { get; }

    ServerUser User { get; }
}
