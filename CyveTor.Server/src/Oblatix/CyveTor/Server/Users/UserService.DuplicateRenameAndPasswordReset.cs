/*
 * Renames Windows accounts that share a username, ignoring case: one account in each group keeps
 * its name and the others get an "_old" suffix. It also completes a password reset by checking the
 * supplied reset secret against the decrypted stored one. On a match it stores a new password hash
 * with an encrypted token and cookie secret.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;
using System.Linq;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
        {
            using var step = Profiler.Task("UserService.RenameDuplicateUsernames");

            var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

            // Only Windows accounts are grouped, case-insensitively, and a group of one is
            // dropped.
            var duplicates = users
                .Where(a => a.UserType == "Windows")
                .GroupBy(a => a.Username.MustNotBeNull("x.Username"), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(a => a.Key, a => a.ToArray())
                .Where(a => a.Value.Length > 1);

            foreach (var (username, sameNameUsers) in duplicates)
            {
                // Under any other authentication type no directory lookup happens, so the first
                // account in the group is kept.
                var windowsUser = _effectiveAuthenticationTypeReader.Value == "Windows"
                    ? _windowsUserFinder.Find(username)
                    : null;

                // SingleOrDefault throws if two accounts in the group carry the directory
                // account's key; with no match, the first account in the list order is kept.
                var activeUser = windowsUser != null
                    ? sameNameUsers.SingleOrDefault(a => a.UserKey == windowsUser.Key) ?? sameNameUsers[0]
                    : sameNameUsers[0];

                int renameCount = 0;

                // Accounts that share the kept account's UserKey are skipped, so only accounts
                // with other keys get renamed.
                foreach (var user in sameNameUsers.Where(a => a.UserKey != activeUser.UserKey))
                {
                    // With "ann" kept, "Ann" becomes "Ann_old" and "ANN" becomes "ANN_old1"; each
                    // name keeps its own casing, and the new names are not checked against names
                    // already in use.
                    var rename = user.Username + "_old" + (renameCount == 0 ? "" : renameCount.ToString());

                    await _userDatabase.SaveAsync(user.Update(rename, user.DisplayName, user.UserKey), cancellationToken).ConfigureAwait(false);

                    ApplicationLog.WriteInfo($"User with id {user.UserId} renamed from {user.Username} to {rename}.");

                    renameCount++;
                }
            }
        }

        public async Task<ServerUser?> ResetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            using var step = Profiler.Task("UserService.ResetPasswordAsync");

            // All four values are required, and the check throws before any lookup.
            if (String.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) ||
                String.IsNullOrEmpty(cyveTorUser.Password) ||
                String.IsNullOrEmpty(cyveTorUser.Token) ||
                String.IsNullOrEmpty(cyveTorUser.CookieSecret))
            {
                throw new ArgumentException("ResetPassword arguments are missing.");
            }

            var serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();

            // A missing user, a user with no pending reset and a wrong secret all give null. The
            // stored secret is encrypted and is compared as decrypted text.
            if (serverUser?.PasswordResetSecret == null || TripleDesCipher.DecryptText(serverUser.PasswordResetSecret) != cyveTorUser.PasswordResetSecret)
            {
                return null;
            }

            // The new token and cookie secret are encrypted before ResetPassword builds the record
            // that is saved.
            var password = _passwordHasher.HashPassword(cyveTorUser.Password);
            var token = TripleDesCipher.EncryptText(cyveTorUser.Token);
            var cookieSecret = TripleDesCipher.EncryptText(cyveTorUser.CookieSecret);

            return await _userDatabase.SaveAsync(serverUser.ResetPassword(password, token, cookieSecret), cancellationToken).ConfigureAwait(false);
        }
    }
}
