/*
 * Works out the operations that the current user may do on one user's account: e-mail changes
 * for the account types that keep their own address, password reset and lock or unlock for the
 * server's own accounts while the server signs in with them, activation of an archived account
 * while the licence has room, and deletion of any account but one's own. Nothing is allowed on a
 * deleted account.
 */
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public class UserAllowedOperationsBuilder(
    IEffectiveAuthenticationTypeReader effectiveAuthenticationTypeReader,
    int currentUserId,
    bool isUserCountBelowLicenseLimit)
{
    public IReadOnlySet<ServerUserOperation> Build(ServerUser user)
    {
        var operations = new HashSet<ServerUserOperation>();
        if (user.Deleted)
        {
            return operations;
        }

        var isCurrentUser = user.Id == currentUserId;
        if (user.UserType is "CyveTor" or "Windows" || user.UserType == "MultiMethod" && user.EmailSource is null)
        {
            operations.Add(ServerUserOperation.ChangeEmail);
        }

        if (user.UserType == "CyveTor" && effectiveAuthenticationTypeReader.Value == "CyveTor")
        {
            operations.Add(ServerUserOperation.ResetPassword);
            if (!isCurrentUser)
            {
                operations.Add(user.LockSecret == null ? ServerUserOperation.Lock : ServerUserOperation.Unlock);
            }
        }

        if (user.Archived && isUserCountBelowLicenseLimit)
        {
            operations.Add(ServerUserOperation.Activate);
        }

        if (!isCurrentUser)
        {
            operations.Add(ServerUserOperation.Delete);
        }

        return operations;
    }
}
