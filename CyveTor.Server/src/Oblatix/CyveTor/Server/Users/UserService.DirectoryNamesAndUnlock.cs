/*
 * Keeps stored users in step with the Windows directory and lifts account locks, using the class's
 * user database, password hasher, Windows user finder and authentication-type reader. The
 * directory update runs only under Windows authentication: it finds the account by the security id
 * stored as UserKey, and it saves only when the display name, username or e-mail differs. An
 * unlock first checks the supplied lock secret against the decrypted stored one in fixed time. It
 * then stores a new password hash together with an encrypted token and cookie secret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Users;
using System.Threading;
using Oblatix.CyveTor.Shared.Profiling;

#pragma warning disable 1591

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
	{
		public async Task UpdateNamesFromActiveDirectory(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
		{
			using (Profiler.Task("UserService.UpdateNamesFromActiveDirectory"))
			{
                foreach (var user in users)
                {
                    await UpdateUserDetailsFromActiveDirectoryAsync(user, cancellationToken).ConfigureAwait(false);
                }
			}
		}

		public async Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user,
			CancellationToken cancellationToken)
		{
			using (Profiler.Task("UserService.UpdateNameFromActiveDirectory"))
			{
                // The stored UserKey serves as the security id. Under any other authentication
                // type no lookup is done, so nothing is saved.
                var windowsUser = _effectiveAuthenticationTypeReader.Value == "Windows"
                    ? _windowsUserFinder.FindBySecurityId(user.UserKey)
                    : null;

				if (windowsUser != null)
				{
					var details = await windowsUser.GetUserDetailsAsync(TimeSpan.FromSeconds(30), cancellationToken);

					// Since && binds tighter than ||, a save is needed when the directory has a
					// different name, when the usernames differ by ordinal comparison, or when the
					// directory has a different e-mail. For example, directory "Ann Lee" against
					// stored "Ann" saves; null details with an equal username save nothing.
					if (details?.Name != null && user.DisplayName != details.Name ||
					    windowsUser.Username != user.Username ||
					    details != null && details.Email != null && user.Email != details.Email)
					{
                        // The username always comes from the directory, while a name or e-mail
                        // that the directory lacks keeps the stored value.
                        await _userDatabase.SaveAsync(user.Update(
                                username: windowsUser.Username,
                                displayName: details?.Name ?? user.DisplayName,
                                userKey: user.UserKey,
                                email: details?.Email ?? user.Email),
                                cancellationToken).ConfigureAwait(false);
					}
				}
			}
		}

        public async Task<ServerUser?> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.UnlockUserAsync"))
            {
                // The cast throws InvalidCastException for any source that is not a CyveTorUser.
                var cyveTorUser = (CyveTorUser)user;

                // All four values are required, and the check throws before anything is read.
                if (String.IsNullOrEmpty(cyveTorUser.LockSecret) || String.IsNullOrEmpty(cyveTorUser.Password) || String.IsNullOrEmpty(cyveTorUser.Token) || String.IsNullOrEmpty(cyveTorUser.CookieSecret))
                {
                    throw new ArgumentException("UnlockUser arguments are missing.");
                }

                // SingleOrDefault throws if more than one row has this type and key.
                var userInDb = (await _userDatabase.GetAsync(
                    UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), CancellationToken.None)
                    .ConfigureAwait(false)).SingleOrDefault();

                // Callers get the same null for an unknown user, an account that is not locked (no
                // stored secret) and a wrong secret. The stored secret is encrypted, so it is
                // decrypted before the compare.
                if (userInDb?.LockSecret == null || !LockSecretsMatch(TripleDesCipher.DecryptText(userInDb.LockSecret), cyveTorUser.LockSecret)) return null;

                // The password is stored only as a hash, while the token and cookie secret are
                // stored encrypted.
                var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
                var token = TripleDesCipher.EncryptText(cyveTorUser.Token);
                var cookieSecret = TripleDesCipher.EncryptText(cyveTorUser.CookieSecret);
                var unlocked = userInDb.Unlock(passwordHash, token, cookieSecret);
                return await _userDatabase.SaveAsync(unlocked, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// FixedTimeEquals takes the same time wherever the first differing byte falls, but returns
        /// false at once when the byte lengths differ.
        /// </summary>
        private static bool LockSecretsMatch(string? stored, string supplied)
        {
            if (stored == null) return false;
            return CryptographicOperations.FixedTimeEquals(
                Encoding.UTF8.GetBytes(stored),
                Encoding.UTF8.GetBytes(supplied));
        }
	}
}
