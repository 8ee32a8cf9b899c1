/*
 * Manages the account lifecycle of server users: setting a primary team, the forgotten-password
 * token flow and direct password reset, email changes, syncing display name, email and teams from
 * LDAP or a Windows domain, wiping a user's data, licence-based deactivation and per-user
 * operation permissions. Most writes use EF Core bulk ExecuteUpdateAsync/ExecuteDeleteAsync
 * against the database directly, while a few steps change tracked entities and then save through
 * SaveChangesEnsuringConcurrencyAsync. Password reset checks and clears the token inside a
 * distributed lock keyed by user id. The directory sync compares fetched details with stored ones
 * and writes only what differs.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Server.Caching;
using Oblatix.CyveTor.Server.Configuration;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Mail;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Users.Filters;
using Oblatix.CyveTor.Server.Users.LdapPath;
using Oblatix.CyveTor.Server.UserSync;
using Oblatix.CyveTor.Shared.Commands;
using Oblatix.CyveTor.Shared.Configuration;
using Oblatix.CyveTor.Shared.Licences;
using Oblatix.CyveTor.Shared.Reports;
using Oblatix.CyveTor.Shared.Reports.DistributedReports;
using Oblatix.CyveTor.Shared.Settings;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using TimelineEntity = Oblatix.CyveTor.Shared.Entities.Timeline;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task<ServerUser> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken = default)
        {
            // A null primaryTeamId skips the update entirely, so this never clears an existing
            // primary team; it only reloads and returns the user.
            if (primaryTeamId is { } id)
            {
                var team = await _serverDataReadOnly.Teams
                    .Include(t => t.Users)
                    .FirstOrDefaultAsync(t => t.Id == id, cancellationToken).ConfigureAwait(false);
                // The primary team is set only when the team exists and the user is already a
                // member. Otherwise the call changes nothing and still returns the user.
                if (team != null && team.Users.Any(u => u.Id == userId))
                {
                    await _serverDataReadOnly.Users
                        .Where(u => u.Id == userId)
                        .ExecuteUpdateAsync(u => u.SetProperty(x => x.PrimaryTeamId, primaryTeamId), cancellationToken).ConfigureAwait(false);
                }
            }

            // The reload includes Teams and PrimaryTeam so callers see the new value. SingleAsync
            // throws if the user id does not exist.
            return await _serverDataReadOnly.Users.Include(u => u.Teams).Include(u => u.PrimaryTeam!.Team)
                .SingleAsync(u => u.Id == userId, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ServerUser?> ForgetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            // Every forgot-password request is logged with the username.
            _log.Info("Forgetting password: " + cyveTorUser.Username);
            var user = (await _dataFactory.GetQueryableAsync<ServerUser>(cancellationToken))
                .WithUsername(cyveTorUser.Username)
                .FirstOrDefault();

            if (user == null)
            {
                throw new UserDoesNotExistException(cyveTorUser.Username);
            }

            // The stored UserSource is copied back onto the caller's CyveTorUser, so the caller
            // learns the user's source even though only a ServerUser is returned.
            cyveTorUser.UserSource = user.UserSource;

            // A fresh token replaces any earlier one, so only the latest emailed token can pass
            // the check in ResetPasswordAsync. Its lifetime is _reportApp.HoursReTokenIsValid;
            // with 24, a request at 10:00 UTC stays valid until 10:00 UTC the next day.
            user.PasswordReset = PasswordGenerator.Generate(_reportApp.PasswordLength);
            user.PasswordResetExpirationDateTime = DateTime.UtcNow.AddHours(_reportApp.HoursReTokenIsValid);
            await _dataFactory.UpdateAsync(user, cancellationToken).ConfigureAwait(false);
            return await GetServerUserAsync(user.Id, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ServerUser?> ResetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            var user = (await _dataFactory.GetQueryableAsync<ServerUser>(cancellationToken))
                .WithUsername(cyveTorUser.Username)
                .FirstOrDefault();

            if (user == null)
            {
                throw new UserDoesNotExistException(cyveTorUser.Username);
            }

            cyveTorUser.UserSource = user.UserSource;
            // The lock key "User-{id}" serialises concurrent resets for the same user, so one
            // token cannot be checked and consumed by two requests at once.
            await using (await _distributionLock.AcquireAsync($"User-{user.Id}").ConfigureAwait(false))
            {
                // This runs before the secret comparison, so an expired token is rejected even
                // when it matches.
                await ThrowIfExpiredPasswordResetAsync(user);
                // A '+' in a token sent through a URL query string can arrive decoded as a space,
                // so spaces are turned back into '+' before comparing. Example: "ab cd" is
                // compared as "ab+cd".
                if (user.PasswordReset == cyveTorUser.PasswordResetSecret.Replace(" ", "+"))
                {
                    // Clearing the token makes it single-use. The account lock and failed-login
                    // counter are reset too, so a locked-out user can sign in again after a
                    // successful reset.
                    user.RemovePasswordReset();
                    user.ClearLock();
                    user.LoginFailed = 0;
                    await _serverDataReadOnly.SaveChangesEnsuringConcurrencyAsync(cancellationToken).ConfigureAwait(false);
                    return await GetServerUserAsync(user.Id, cancellationToken).ConfigureAwait(false);
                }
            }

            // A wrong secret returns null rather than throwing, while a missing user throws
            // UserDoesNotExistException.
            return null;
        }

        public async Task<ServerUser?> ResetPasswordHardAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            var user = (await _dataFactory.GetQueryableAsync<ServerUser>(cancellationToken))
                .WithUsername(cyveTorUser.Username)
                .FirstOrDefault();

            cyveTorUser.UserSource = user?.UserSource;

            if (user == null)
            {
                throw new UserDoesNotExistException(cyveTorUser.Username);
            }

            // The new password is set unconditionally and any pending reset token is removed. No
            // token or expiry is checked here, so callers decide who may use this path.
            user.Password = cyveTorUser.Password!;
            user.PasswordReset = null;
            user.PasswordResetExpirationDateTime = null;
            await _serverDataReadOnly.SaveChangesEnsuringConcurrencyAsync(cancellationToken).ConfigureAwait(false);

            return await GetServerUserAsync(user.Id, cancellationToken).ConfigureAwait(false);
        }

        public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
        {
            // This throws before any change if the email already belongs to a user in the
            // database.
            await ThrowIfCurrentUserAlreadyExistsInDbAsync(email, false, cancellationToken).ConfigureAwait(false);
            var user = await _dataFactory.GetQueryableAsync<ServerUser>(cancellationToken).ConfigureAwait(false);

            // SingleOrDefault yields null when no user has this id.
            var idsUserName = user.Where(x => x.Id == userId).Select(x => x.Username).SingleOrDefault();

            await user.Where(x => x.Id == userId)
                .ExecuteUpdateAsync(x =>
                    x.SetProperty(y => y.ChangeUserNameToken, (string?)null)
                        .SetProperty(y => y.Email, email)
                        .SetProperty(y => y.UserSource, y => idsUserName), cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            // Rows with a null expiry are not matched by the comparison in SQL, so only users
            // holding a token whose time has passed are cleared.
            await (await _dataFactory.GetQueryableAsync<ServerUser>(cancellationToken).ConfigureAwait(false))
                .Where(x => x.PasswordResetExpirationDateTime < DateTime.UtcNow)
                .ExecuteUpdateAsync(x => x.SetProperty(y => y.PasswordReset, (string?)null)
                    .SetProperty(y => y.PasswordResetExpirationDateTime, (DateTime?)null), cancellationToken).ConfigureAwait(false);
        }

        public async Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken)
        {
            // Passing null for mailError clears a recorded error.
            await (await _dataFactory.GetQueryableAsync<ServerUser>(cancellationToken).ConfigureAwait(false))
                .Where(x => x.Id == userId)
                .ExecuteUpdateAsync(x => x.SetProperty(y => y.MailError, mailError), cancellationToken).ConfigureAwait(false);
        }

        [SupportedOSPlatform("windows")]
        private async Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(_configuration.LdapDomain)
                && (user.UserSource != UserSourceConstants.UserSourceLdap
                && user.UserSource != UserSourceConstants.UserSourceDomain))
            {
                return;
            }

            // userDt collects the directory's view of the user; the calls below fill it, and its
            // DisplayName, Email, Teams and ResultFromLdap are read afterwards.
            var userDt = new UserDt();

            // Users already marked as coming from LDAP or a domain use their stored username
            // directly. Other users go through the configured integration type to find their
            // directory entry.
            if (user.UserSource == UserSourceConstants.UserSourceLdap)
            {
                await _distributedIdCounter.UpdateUserDetailsFromLdapAsync(userDt, user.Username, user.UserSource, cancellationToken).ConfigureAwait(false);
            }
            else if (user.UserSource == UserSourceConstants.UserSourceDomain)
            {
                await _distributedIdCounter.UpdateUserDetailsFromDomainAsync(userDt, user.Username, user.UserSource, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                if (_configuration.LdapIntegrationType == LdapIntegrationTypeEnum.Native)
                {
                    var userName = _registeredUserFilter.GetUserName(user.Username);
                    var adHelper = _activeDirectoryLdapPathProvider.GetUserAdHelper(userName);
                    // A null helper means no directory entry was found, so userDt keeps its
                    // defaults and the comparisons below treat the fetched fields as empty.
                    if (adHelper != null)
                    {
                        await _distributedIdCounter.UpdateUserDetailsFromLdapAsync(userDt, adHelper.UserDn, userName, UserSourceConstants.UserSourceLdap, cancellationToken).ConfigureAwait(false);
                    }
                }
                else
                {
                    var domain = _registeredUserFilter.GetDomain(user.Username);
                    var domainPath = _activeDirectoryLdapPathProvider.GetServer(domain);
                    // An empty server path for the user's domain skips the lookup in the same way.
                    if (!string.IsNullOrEmpty(domainPath))
                    {
                        var userName = _registeredUserFilter.GetUserName(user.Username);
                        await _distributedIdCounter.UpdateUserDetailsFromDomainAsync(userDt, domainPath, domain, userName, UserSourceConstants.UserSourceDomain, cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            // The last synchronisation is recorded only when the lookup reported a result.
            if (userDt.ResultFromLdap.HasValue)
            {
                await _userService.SetLastSynchronizationAsync(user.Id, userDt.ResultFromLdap, cancellationToken).ConfigureAwait(false);
            }

            var emailChanged = user.Email != userDt.Email;
            // Team names are compared after sorting, so the same teams in another order do not
            // count as a change.
            var teamsChanged = !user.Teams.Select(x => x.Name).Order().SequenceEqual(userDt.Teams.Order());

            // When nothing differs, the method returns without saving anything.
            if (userDt.DisplayName == user.DisplayName && !emailChanged && !teamsChanged)
            {
                return;
            }

            // For directory-managed users, a changed email is not written directly. A change-email
            // token is sent to the new address and the method returns at once, so display name and
            // team changes found in this same pass are not applied.
            if ((_configuration.UserManagementType == UserManagementTypeEnum.ActiveDirectory || user.UserSource == UserSourceConstants.UserSourceLdap || user.UserSource == UserSourceConstants.UserSourceDomain) && emailChanged)
            {
                await SendChangeUserEmailTokenAsync(userDt.Email, cancellationToken).ConfigureAwait(false);
                return;
            }

            // A null display name from the directory never overwrites the stored one.
            if (userDt.DisplayName != null && userDt.DisplayName != user.DisplayName)
            {
                await _serverDataReadOnly.Users
                    .Where(u => u.Id == user.Id)
                    .ExecuteUpdateAsync(u => u.SetProperty(x => x.DisplayName, userDt.DisplayName!), cancellationToken).ConfigureAwait(false);
            }

            if (userDt.Email != null && emailChanged)
            {
                await _serverDataReadOnly.Users
                    .Where(u => u.Id == user.Id)
                    .ExecuteUpdateAsync(u => u.SetProperty(x => x.Email, userDt.Email!), cancellationToken).ConfigureAwait(false);
            }

            if (teamsChanged)
            {
                // EvaluateTeams returns the complete team list plus the teams to add and remove.
                // The configured excluded team is taken out of the list before anything is stored.
                var evaluation = EvaluateTeams(userDt.Teams, user);
                user.Teams = evaluation.Teams;
                user.Teams.Remove(_configuration.UserSyncTeamToBeExcluded!);

                // Team memberships change only when department or title import is enabled;
                // otherwise the detected difference updates only the in-memory Teams list.
                if (_configuration.UserSyncImportDepartmentOrTitleAsTeam == true)
                {
                    if (_configuration.UserSyncReplaceExistingTeams == true)
                    {
                        // Replace mode deletes all of the user's team links and then recreates
                        // them from the evaluated list. Merge mode removes only the evaluated
                        // removals and adds only the evaluated additions, leaving other
                        // memberships untouched.
                        await _serverDataReadOnly.UserTeam.Where(x => x.UserId == user.Id).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
                        await CreateTeamsAndAssociateWithUserAsync(user, user.Teams, false, cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        await DissociateUserFromTeamsAndDeleteAsync(user.Id, evaluation.TeamsToBeDeleted ?? [], cancellationToken).ConfigureAwait(false);
                        await CreateTeamsAndAssociateWithUserAsync(user, evaluation.TeamsToBeAdded!, false, cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            // This persists the tracked changes made above. The bulk updates before it have
            // already reached the database.
            await _serverDataReadOnly.SaveChangesEnsuringConcurrencyAsync(cancellationToken).ConfigureAwait(false);
        }

        private async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
        {
            // Each statement deletes the user's rows from one table directly in the database,
            // bypassing the change tracker. Any error stops the sequence, leaving the earlier
            // deletions in place.
            await _serverDataReadOnly.UserTeam
                .Where(x => x.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await DeleteCustomWorkTimeSettingsAsync(user.Id, cancellationToken).ConfigureAwait(false);

            await _serverDataReadOnly.UserGroup
                .Where(g => g.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await _serverDataReadOnly.UserServerEvent
                .Where(e => e.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await _serverDataReadOnly.UserServerSetting
                .Where(e => e.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await _serverDataReadOnly.VisibleTagUserTag
                .Where(e => e.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await _serverDataReadOnly.UserPersonalPreferenceSetting
                .Where(e => e.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await _serverDataReadOnly.UserTag
                .Where(e => e.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await (await _dataFactory.GetQueryableAsync<ServerSettingPatch>(cancellationToken).ConfigureAwait(false))
                .Where(x => x.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            // Timeline rows are deleted first, then the user's on-disk timeline directory is
            // removed.
            await DeleteUserTimelinesAsync(user.Id, cancellationToken).ConfigureAwait(false);
            await JsonTimelineSource.DeleteDirectoryAsync(_configuration, user.Id).ConfigureAwait(false);
        }

        private async Task DeleteCustomWorkTimeSettingsAsync(int userId, CancellationToken cancellationToken)
        {
            // Only the first custom work-time settings row for the user is examined.
            var customWorkTimeSettings = await _serverDataReadOnly.CustomWorkTimeSettings.FirstOrDefaultAsync(x => x.UserId == userId, cancellationToken).ConfigureAwait(false);
            if (customWorkTimeSettings?.FixedLargeContext?.Id is { } custWorkTimeSettingsId)
            {
                // The reference is cleared and saved before the FixedLargeContext row is deleted,
                // so the settings row no longer points at the row being removed.
                customWorkTimeSettings.FixedLargeContext = null;
                await _serverDataReadOnly.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
                await _serverDataReadOnly.FixedLargeContexts.Where(x => x.Id == custWorkTimeSettingsId).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
        {
            // Activities are deleted before their timelines because each activity is filtered
            // through its parent Timeline.
            await _serverDataReadOnly.TimelineActivities.Where(x => x.Timeline!.UserId == userId).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
            await _serverDataReadOnly.Timelines.Where(x => x.UserId == userId).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
        }

        public IUserSource CreateUserSource(
            string username,
            string? displayName = null,
            string? password = null,
            string? token = null,
            string? cookieSecret = null,
            string? lockSecret = null,
            string? passwordResetSecret = null)
        {
            // The optional arguments are passed through unchanged to a new CyveTorUser.
            return new CyveTorUser(username, displayName, password, token, cookieSecret, lockSecret, passwordResetSecret);
        }

        public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
        {
            // The flag ensures the database is written only when a licence error is actually
            // assigned.
            var somethingChanged = false;

            // A user whose Authenticity differs from the current licence's token is marked as not
            // part of this licence.
            if (serverUser.Authenticity != _licenceManager.GetAuthenticityToken())
            {
                _log.Info("Deactivating user because of licence change: " + serverUser.Username);
                serverUser.LicenceError = LicenceError.ThisUserIsNotPartOfYourCurrentLicence;
                somethingChanged = true;
            }

            var userCountBelowLicenceLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken);

            // When both checks fail, this assignment runs second, so LimitOfActiveUsersWasReached
            // is the error that is stored.
            if (!userCountBelowLicenceLimit)
            {
                _log.Info("Deactivating user because license limit reached: " + serverUser.Username);
                serverUser.LicenceError = LicenceError.LimitOfActiveUsersWasReached;
                somethingChanged = true;
            }

            if (somethingChanged)
            {
                // Only the LicenceError column is updated. The same ServerUser instance is
                // returned with the new error set, or untouched when both checks pass.
                await (await _dataFactory.GetQueryableAsync<ServerUser>(cancellationToken))
                    .Where(x => x.Id == serverUser.Id)
                    .ExecuteUpdateAsync(x => x.SetProperty(y => y.LicenceError, serverUser.LicenceError), cancellationToken).ConfigureAwait(false);
            }

            return serverUser;
        }

        public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default)
        {
            var activeUserLimit = _licenceManager.GetActiveUserLimit();

            // A limit of -1 means no limit, so the cached active-user count is never read.
            // Otherwise the count may equal the limit: with a limit of 10, a count of 10 passes
            // and 11 fails.
            return activeUserLimit == -1 ||
                   await _cacheManager.InvokeGetActiveUserCountAsync(cancellationToken).ConfigureAwait(false) <= activeUserLimit;
        }

        public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default)
        {
            // The three role operation sets are built once and shared by every user in the loop.
            var userOperations = new Dictionary<int, IReadOnlySet<ServerUserOperation>>();
            var adminAllowedOperations = GetAdminAllowedOperations();
            var userAllowedOperations = GetUserAllowedOperations();
            var managerAllowedOperations = GetManagerAllowedOperations();

            foreach (var serverUser in users)
            {
                // A user id that appears twice keeps the result of its last occurrence.
                userOperations[serverUser.Id] = GetAllowedOperationForUser(serverUser, currentUserId, userAllowedOperations, adminAllowedOperations, managerAllowedOperations);
            }

            return userOperations;
        }

        public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation serverUserOperation, CancellationToken cancellationToken = default)
        {
            var adminAllowedOperations = GetAdminAllowedOperations();
            var userAllowedOperations = GetUserAllowedOperations();
            var managerAllowedOperations = GetManagerAllowedOperations();
            // Uses the same per-user evaluation as GetAllowedOperationsAsync and reports whether
            // the requested operation is in the resulting set.
            return GetAllowedOperationForUser(user, currentUserId, userAllowedOperations, adminAllowedOperations, managerAllowedOperations).Contains(serverUserOperation);
        }
    }
}
