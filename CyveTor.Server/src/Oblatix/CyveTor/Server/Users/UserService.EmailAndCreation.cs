/*
 * Changes a user's e-mail address, checks which operations are allowed on a user, and creates
 * local accounts, all reading and writing through _userDatabase. An e-mail change loads one user
 * by id, rebuilds the record according to its UserType, replaces the reset tokens when a password
 * hash exists, then saves. CheckOperationAsync and CreateUserAsync both call
 * IsUserCountBelowLicenseLimitAsync. That count decides which operations are offered and whether a
 * new account is saved archived.
 */
using System.Runtime.CompilerServices;
using Autofac;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    public async Task ChangeUserEmailAsync(
        int userId,
        string email,
        CancellationToken cancellationToken
    )
    {
        using var profile = Profiler.Task("UserService.ChangeUserEmailAsync", null);

        // SingleOrDefault throws if the query returns more than one user; an unknown id gives
        // null, which is handled below.
        var serverUser = (
            await _userDatabase
                .GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken)
                .ConfigureAwait(false)
        ).SingleOrDefault();

        if (serverUser == null)
        {
            throw new NotFoundException($"User with id {userId} could not be found.");
        }

        // For "CyveTor" accounts the e-mail also becomes the username and the source of a
        // regenerated user key. "Windows" keeps the username, display name and key and replaces
        // only the e-mail. "MultiMethod" is rejected when EmailSource is set; otherwise it becomes
        // a copy with the new e-mail and update time. Any other type throws UserNotFoundException.
        serverUser = serverUser.UserType switch
        {
            "CyveTor" => serverUser.Update(
                email,
                serverUser.Name,
                CyveTorUser.CreateUserKey(email),
                email
            ),
            "Windows" => serverUser.Update(
                serverUser.Username.MustNotBeNull(),
                serverUser.DisplayName,
                serverUser.UserKey,
                email
            ),
            "MultiMethod" => (serverUser.EmailSource is not null)
                ? throw new ArgumentValidationException(
                    "The email address is supplied by the user's sign-in method."
                )
                : serverUser with
                {
                    Email = email,
                    UpdatedUtcTime = SettingsTimeProvider.Current.GetUtcDateTimeNow(),
                },
            _ => throw new UserNotFoundException(),
        };

        // Only accounts with a stored password are reset: the existing hash is passed through, and
        // the other two arguments are newly generated tokens, 3DES-encrypted as the other writers store them.
        if (serverUser.Password is not null)
        {
            serverUser = serverUser.ResetPasswordHard(
                serverUser.Password,
                TripleDesCipher.EncryptText(_tokenGenerator.Generate()),
                TripleDesCipher.EncryptText(_tokenGenerator.Generate())
            );
        }

        // CancellationToken.None is used, so once the record is rebuilt a cancellation request no
        // longer stops the write.
        await _userDatabase
            .SaveAsync(serverUser, CancellationToken.None)
            .ConfigureAwait(false);

        _logger.LogInformation(
            $"User updated: UserId {serverUser.UserId}, UserKey {serverUser.UserKey}"
        );
    }

    public async Task<bool> CheckOperationAsync(
        int currentUserId,
        ServerUser user,
        ServerUserOperation serverUserOperation,
        CancellationToken cancellationToken)
    {
        // Each call queries the user count against the license limit before building the allowed
        // set for currentUserId.
        var currentUserOperations = new UsersAllowedOperationsBuilder(
            new UserAllowedOperationsBuilder(_effectiveAuthenticationTypeReader, currentUserId,
                await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false)));
        // True only if the requested operation is among those allowed on this user.
        return currentUserOperations.GetAllowedOperations(user).Contains(serverUserOperation);
    }

    public async Task<ServerUser> CreateUserAsync(
        IUserSource cyveTorUser,
        CancellationToken cancellationToken
    )
    {
        using var profile = Profiler.Task("UserService.CreateUserAsync", null);

        // The cast throws InvalidCastException for any other IUserSource implementation.
        var user = (CyveTorUser)cyveTorUser;

        // Fails before anything is hashed or saved.
        if (
            string.IsNullOrEmpty(user.LockSecret)
            || string.IsNullOrEmpty(user.Username)
            || !user.ValidateEmail()
        )
        {
            throw new ArgumentException("CreateUser arguments are invalid or missing.");
        }

        // The lock secret is kept only as its Argon2 hash.
        var passwordHashHex = user.LockSecret.Argon2Hash();
        var serverUser = ServerUser.CreateNew(
            "CyveTor",
            user.UserKey,
            user.Username,
            user.DisplayName,
            null,
            null,
            null,
            null,
            passwordHashHex,
            1,
            null
        );

        // At the limit the account is still created and saved, but archived.
        if (!await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false))
        {
            serverUser = serverUser.Archive();
        }

        // Returns the user that SaveAsync hands back, not the local instance.
        return await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
    }
}
