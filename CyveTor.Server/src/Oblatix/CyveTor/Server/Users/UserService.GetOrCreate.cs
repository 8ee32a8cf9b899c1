/*
 * Resolves a user from an IUserSource by type and key, creating and saving one from the source's
 * details when none is stored. Otherwise it refreshes the stored username. A keyed lock serializes
 * calls for the same user. New users are saved archived once active users reach the licence limit.
 * The batch method resolves sources one after another.
 */
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("UserService.GetOrCreateUserAsync");

        // The lock spans lookup, creation and save, so two concurrent calls for one type and key
        // cannot both miss the user and each create it.
        using (await _getOrCreateUserLock.LockAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false))
        {
            var userQuery = UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey);
            var users = await _userDatabase.GetAsync(userQuery, cancellationToken).ConfigureAwait(false);
            // More than one stored match throws here instead of picking one.
            var existing = users.SingleOrDefault();
            if (existing == null)
            {
                // This is an exact type check, so subclasses of CyveTorUser still reach
                // creation.
                if (userSource.GetType() == typeof(CyveTorUser))
                    throw new UserNotFoundException();
                
                using (Profiler.Task("CreateUser"))
                {
                    var details = await userSource.GetUserDetailsAsync(timeout: TimeSpan.FromSeconds(10), cancellationToken);
                    existing = ServerUser.CreateNew(userSource.UserType, userSource.UserKey, userSource.Username ?? "", details?.Name ?? "", details?.Email);
                    // This check runs before the save, so the new user is not counted. With limit
                    // 5 and 5 active users, 5 < 5 fails and the user is archived.
                    if (!await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false))
                        existing = existing.Archive();
                    existing = await _userDatabase.SaveAsync(existing, cancellationToken).ConfigureAwait(false);
                }
                return new GetOrCreateUserResult(existing, false);
            }

            // A null source username compares as empty, so null against a stored "" causes no
            // save.
            if (existing.Username != (userSource.Username ?? ""))
                existing = await _userDatabase.SaveAsync(existing.Update(userSource.Username ?? "", existing.Name, existing.UserKey), cancellationToken).ConfigureAwait(false);

            return new GetOrCreateUserResult(existing, true);
        }
    }

    public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("UserService.GetOrCreateUsersAsync");
        var users = new List<ServerUser>();
        // Each source is awaited in turn under its own lock. An exception stops the loop and
        // discards results gathered so far.
        foreach (var userSource in userSources)
        {
            var result = await GetOrCreateUserAsync(userSource, cancellationToken).ConfigureAwait(false);
            users.Add(result.ServerUser);
        }
        return users.ToArray();
    }

    public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default)
    {
        LicenseInfo licenseLimit = _licenseReader.TryReadLicensePermissions();
        var usersCount = (await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false)).Length;
        // Without licence permissions the limit is 1, so only the first active user stays
        // unarchived.
        return usersCount < (licenseLimit?.Permissions.UsersCount ?? 1);
    }
}
