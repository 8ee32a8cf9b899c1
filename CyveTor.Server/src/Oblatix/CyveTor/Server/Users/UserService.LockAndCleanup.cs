/*
 * Implements three user-maintenance operations over the shared _userDatabase, each timed by a
 * profiler scope that closes when the method ends. Locking looks up one user by type and key and
 * saves a locked copy holding the encrypted lock secret. The two cleanup methods load every user,
 * filter the list in memory and handle each match in turn, awaiting one save before starting the
 * next.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Cryptography;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    public async Task<ServerUser> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task(nameof(UserService) + "." + nameof(LockUserAsync));

        // The cast throws InvalidCastException when the caller passes any other IUserSource
        // implementation.
        var cyveTorUser = (CyveTorUser)user;
        if (string.IsNullOrEmpty(cyveTorUser.LockSecret))
            throw new ArgumentException("LockUser arguments are missing.");

        // SingleOrDefault throws if more than one user shares this type and key.
        var existingUser = (await _userDatabase.GetAsync(
            UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken)
            .ConfigureAwait(false))
            .SingleOrDefault();

        // An unknown user gives null rather than an exception.
        if (existingUser is null)
            return null;

        var lockedUser = existingUser.Lock(TripleDesCipher.EncryptText(cyveTorUser.LockSecret));

        return await _userDatabase.SaveAsync(lockedUser, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task(nameof(UserService) + "." + nameof(RemoveAllExpiredPasswordResetsAsync));
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken)
            .ConfigureAwait(false);
        // The filter is lazy, so the current time is read again for each user during the loop. A
        // reset made exactly 24 hours ago is kept, because the test is strictly greater than; one
        // made 25 hours ago is cleared.
        var usersWithExpiredPasswordReset = users.Where(a => a.PasswordResetSecret != null
                 && a.PasswordResetDate.HasValue
                 && _timeProvider.GetUtcDateTimeNow() - a.PasswordResetDate.Value > TimeSpan.FromHours(24));

        foreach (var user in usersWithExpiredPasswordReset)
            await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken)
                .ConfigureAwait(false);
    }

    public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task(nameof(UserService) + ".RemoveAllDeletedUserReferences");
        // Without IncludeMarkedAsDeleted the query would not return these users, so the Deleted
        // filter below would never match anyone.
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken)
            .ConfigureAwait(false);
        var deletedUsers = users.Where(a => a.Deleted);

        foreach (var deletedUser in deletedUsers)
            await RemoveAllUserReferencesAsync(deletedUser, cancellationToken)
                .ConfigureAwait(false);
    }
}
