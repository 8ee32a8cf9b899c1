/*
 * The user jobs of the server: accounts and their secrets, sign-in users, deletion, directory
 * sync, the licence's user limit and the operations allowed on users.
 */
using System.Runtime.Versioning;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public interface IUserService
{
    bool CanEditUsers { get; }

    /// <summary>
    /// The windows-only attribute makes the platform analyzer warn when this batch overload is
    /// called without a Windows check; the single-user overload below carries no attribute.
    /// </summary>
    [SupportedOSPlatform("windows")]
    Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken);

    [SupportedOSPlatform("windows")]
    Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Keeps the Windows account whose key matches the directory account, or else the first account
    /// in the list, and gives the other accounts with that name an "_old" suffix.
    /// </summary>
    Task RenameDuplicateUsernames(CancellationToken cancellationToken);

    /// <summary>
    /// Updates the users one by one through the single-user overload; an exception stops the
    /// remaining users.
    /// </summary>
    Task UpdateNamesFromActiveDirectory(IEnumerable<ServerUser> users, CancellationToken cancellationToken);

    Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken);

    IUserSource CreateUserSource(string username, string? displayName = null, string? password = null, string? token = null,
        string? cookieSecret = null, string? lockSecret = null, string? passwordResetSecret = null);

    /// <summary>
    /// OwnerAccountStartupService calls this and then ResetPasswordHardAsync, so that the new
    /// account gets a password, a token and a cookie secret.
    /// </summary>
    Task<ServerUser> CreateUserAsync(IUserSource cyveTorUser, CancellationToken cancellationToken);

    Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken = default);

    Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken = default);

    Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken);

    Task<ServerUser> SaveAsync(ServerUser serverUser, CancellationToken cancellationToken = default);

    Task<ServerUser> LockUserAsync(IUserSource user, CancellationToken cancellationToken);

    /// <summary>
    /// Returns null when no such user exists, when the account is not locked, or when the lock
    /// secret does not match. Missing arguments throw instead.
    /// </summary>
    Task<ServerUser?> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken);

    Task<ServerUser?> ForgetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken);

    /// <summary>
    /// Returns null when the reset secret does not match, or when there is no pending reset.
    /// </summary>
    Task<ServerUser?> ResetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken);

    Task<ServerUser> ResetPasswordHardAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken);

    Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken);

    Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken);

    Task<ServerUser> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken);

    Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken);

    Task DeleteAsync(int userId, CancellationToken cancellationToken = default);

    Task DeleteUserCustomWorkTimes(int userId, CancellationToken cancellationToken = default);

    Task DeleteTimelinesAsync(int userId, CancellationToken cancellationToken = default);

    Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken);

    Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default);

    Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken);

    /// <summary>
    /// Takes the same inputs as GetUserIdToAllowedOperationsAsync, but in the other argument order.
    /// </summary>
    Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default);

    Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetUserIdToAllowedOperationsAsync(int currentUserId, IEnumerable<ServerUser> users, CancellationToken cancellationToken);

    /// <summary>
    /// Takes its arguments in a different order from CheckAllowedOperationsAsync, although both ask
    /// the same question.
    /// </summary>
    Task<bool> CheckOperationAsync(int currentUserId, ServerUser user, ServerUserOperation serverUserOperation, CancellationToken cancellationToken);

    Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation serverUserOperation, CancellationToken cancellationToken = default);
}
