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

            var duplicates = users
                .Where(a => a.UserType == "Windows")
                .GroupBy(a => a.Username.MustNotBeNull("x.Username"), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(a => a.Key, a => a.ToArray())
                .Where(a => a.Value.Length > 1);

            foreach (var (key, users2) in duplicates)
            {
                var windowsUser = _effectiveAuthenticationTypeReader.Value == "Windows"
                    ? _windowsUserFinder.Find(key)
                    : null;

                var activeUser = windowsUser != null
                    ? users2.SingleOrDefault(a => a.UserKey == windowsUser.Key) ?? users2[0]
                    : users2[0];

                int c = 0;

                foreach (var user in users2.Where(a => a.UserKey != activeUser.UserKey))
                {
                    var rename = user.Username + "_old" + (c == 0 ? "" : c.ToString());

                    await _userDatabase.SaveAsync(user.Update(rename, user.DisplayName, user.UserKey), cancellationToken).ConfigureAwait(false);

                    ApplicationLog.WriteInfo($"User with id {user.UserId} renamed from {user.Username} to {rename}.");

                    c++;
                }
            }
        }

        public async Task<ServerUser?> ResetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            using var step = Profiler.Task("UserService.ResetPasswordAsync");

            if (String.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) ||
                String.IsNullOrEmpty(cyveTorUser.Password) ||
                String.IsNullOrEmpty(cyveTorUser.Token) ||
                String.IsNullOrEmpty(cyveTorUser.CookieSecret))
            {
                throw new ArgumentException("ResetPassword arguments are missing.");
            }

            var serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();

            if (serverUser?.PasswordResetSecret == null || TripleDesCipher.DecryptText(serverUser.PasswordResetSecret) != cyveTorUser.PasswordResetSecret)
            {
                return null;
            }

            var password = _passwordHasher.HashPassword(cyveTorUser.Password);
            var token = TripleDesCipher.EncryptText(cyveTorUser.Token);
            var cookieSecret = TripleDesCipher.EncryptText(cyveTorUser.CookieSecret);

            var saved = await _userDatabase.SaveAsync(serverUser.ResetPassword(password, token, cookieSecret), cancellationToken).ConfigureAwait(false);

            return saved;
        }
    }
}
