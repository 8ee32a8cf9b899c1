/*
 * Handles password-reset requests and user lookups against the user database. ForgetPasswordAsync
 * and GetAsync both query by user type and key and take the single match; the reset path then
 * stores an encrypted reset secret on that user and saves it. GetUserIdToAllowedOperationsAsync
 * checks the license user count once and shares one builder to map each user ID to its allowed
 * operations.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task<ServerUser?> ForgetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task(nameof(UserService) + "." + nameof(ForgetPasswordAsync));
            // An empty secret counts as missing, just like a null one.
            if (string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) || cyveTorUser.PasswordResetDate == null)
            {
                throw new ArgumentException("ForgetPassword arguments are missing.");
            }
            var users = await _userDatabase.GetAsync(
                    UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey),
                    cancellationToken)
                .ConfigureAwait(false);
            var user = users.SingleOrDefault();
            // An unknown user and a locked user (non-empty LockSecret) both give null, so callers
            // see the same result for either.
            if (user == null || !string.IsNullOrEmpty(user.LockSecret))
            {
                return null;
            }

            // The reset secret is stored encrypted. The check above makes `.Value` non-null here.
            var updatedUser = user.ForgetPassword(TripleDesCipher.EncryptText(cyveTorUser.PasswordResetSecret), cyveTorUser.PasswordResetDate.Value);
            return await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);
        }

        public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetUserIdToAllowedOperationsAsync(
            int currentUserId,
            IEnumerable<ServerUser> users,
            CancellationToken cancellationToken)
        {
            // The license check runs once, so every user is judged against the same result.
            var usersAllowedOperationsBuilder = new UsersAllowedOperationsBuilder(
                new UserAllowedOperationsBuilder(
                    _effectiveAuthenticationTypeReader,
                    currentUserId,
                    await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false)));
            // ToDictionary throws if two users share a UserId.
            return users.ToDictionary(a => a.UserId, usersAllowedOperationsBuilder.Build);
        }

        public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task(nameof(UserService) + "." + nameof(GetAsync));
            var users = await _userDatabase.GetAsync(
                    UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey),
                    cancellationToken)
                .ConfigureAwait(false);
            // Gives null when nothing matches and throws if more than one user matches.
            return users.SingleOrDefault();
        }
    }
}
