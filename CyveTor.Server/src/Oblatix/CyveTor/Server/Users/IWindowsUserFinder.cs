/*
 * Finds Windows accounts by name or security id, and an account's details by name.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public interface IWindowsUserFinder
{
    WindowsUser? Find(string username);

    WindowsUser? FindBySecurityId(string securityId);

    Task<UserDetails?> GetUserDetailsAsync(string username, CancellationToken cancellationToken);
}
