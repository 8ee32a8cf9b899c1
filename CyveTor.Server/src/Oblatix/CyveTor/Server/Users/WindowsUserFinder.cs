/*
 * Finds Windows accounts in the machine's domain through System.DirectoryServices. Windows only.
 */
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

[SupportedOSPlatform("windows")]
public class WindowsUserFinder : IWindowsUserFinder
{
    /// <summary>
    /// Looks the account up by its SAM account name.
    /// </summary>
    public WindowsUser? Find(string username) => Find(IdentityType.SamAccountName, username);

    /// <summary>
    /// Uses the same lookup, keyed by the security id's string form.
    /// </summary>
    public WindowsUser? FindBySecurityId(string securityId) => Find(IdentityType.Sid, securityId);

    /// <summary>
    /// Runs the blocking directory lookup on the thread pool. An unknown account gives null, and
    /// the token only stops a run that has not yet started.
    /// </summary>
    public Task<UserDetails?> GetUserDetailsAsync(string username, CancellationToken cancellationToken)
        => Task.Run(() => Find(username) is { } user ? new UserDetails(user.Name, user.Email) : null, cancellationToken);

    private static WindowsUser? Find(IdentityType identityType, string value)
    {
        // Each lookup opens and disposes its own domain context, so calls share no state.
        using var context = new PrincipalContext(ContextType.Domain);
        using var principal = UserPrincipal.FindByIdentity(context, identityType, value);
        // No principal means no such account.
        return principal == null
            ? null
            : new WindowsUser(principal.Sid.Value, principal.SamAccountName, principal.DisplayName, principal.EmailAddress);
    }
}
