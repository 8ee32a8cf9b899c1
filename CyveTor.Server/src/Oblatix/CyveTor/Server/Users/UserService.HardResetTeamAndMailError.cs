/*
 * Applies a hard password reset, a primary-team change or a mail error to one stored user through
 * _userDatabase. Each method loads the user with SingleOrDefault, which throws if the query
 * matches more than one user. It then builds a changed copy and saves it. An unknown user makes
 * the first two methods return null without saving, but makes SetMailErrorAsync throw
 * ArgumentException.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task<ServerUser> ResetPasswordHardAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            using var profiler = Profiler.Task(nameof(UserService) + "." + nameof(ResetPasswordHardAsync));

            // All three inputs are checked before the lookup, so an empty cookie secret fails even
            // when no such user exists.
            if (string.IsNullOrEmpty(cyveTorUser.Password) || string.IsNullOrEmpty(cyveTorUser.Token) || string.IsNullOrEmpty(cyveTorUser.CookieSecret))
                throw new ArgumentException("ResetPasswordHard arguments are missing.");

            var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();

            if (user == null)
                return null;

            // The password is hashed with _passwordHasher, while the token and cookie secret are
            // passed on 3DES-encrypted instead of hashed.
            var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
            
            var token = TripleDesCipher.EncryptText(cyveTorUser.Token);
            var cookieSecret = TripleDesCipher.EncryptText(cyveTorUser.CookieSecret);
            
            var updatedUser = user.ResetPasswordHard(passwordHash, token, cookieSecret);

            return await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ServerUser> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken)
        {
            using var profiler = Profiler.Task(nameof(UserService) + "." + nameof(SetPrimaryTeamAsync));

            var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();

            if (user == null)
                return null;

            user = user.SetPrimaryTeamId(primaryTeamId);

            return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
        }

        public async Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken)
        {
            using var profiler = Profiler.Task(nameof(UserService) + "." + nameof(SetMailErrorAsync));

            var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();

            if (user == null)
                throw new ArgumentException("User with id " + userId + " could not be found.");

            // The user's type decides what must already be in place. CyveTor needs a non-empty
            // LockSecret. MultiMethod needs a password method holding a reset secret. Any other
            // type throws, so nothing is saved.
            if (user.UserType == "CyveTor")
            {
                if (string.IsNullOrEmpty(user.LockSecret))
                    throw new InvalidOperationException("Invalid user active status.");
            }
            else if (user.UserType == "MultiMethod")
            {
                // A null AuthMethods list counts as having no outstanding reset instead of causing
                // an exception.
                var hasPasswordReset = user.AuthMethods != null && user.AuthMethods.Any(a => a.MethodType == "password" && a.PasswordResetSecret != null);
                
                if(!hasPasswordReset)
                    throw new InvalidOperationException("The user has no outstanding password link.");
            }
            else
            {
                throw new InvalidOperationException("Invalid user type");
            }
            
            user = user.SetMailError(mailError);
            await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
        }
    }
}
