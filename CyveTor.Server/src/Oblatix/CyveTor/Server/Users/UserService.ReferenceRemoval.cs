/*
 * The parts of the account lifecycle that work on the database directly: wiping a user's data,
 * licence-based deactivation and per-user operation permissions. Most writes use EF Core bulk
 * ExecuteUpdateAsync/ExecuteDeleteAsync against the database directly, while a few steps change
 * tracked entities and then save.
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
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared.Licences;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using TimelineEntity = Oblatix.CyveTor.Shared.Entities.Timeline;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        private async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
        {
            // Each statement deletes the user's rows from one table directly in the database,
            // bypassing the change tracker. Any error stops the sequence, leaving the earlier
            // deletions in place.
            await _dbContext.UserTeam
                .Where(x => x.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await DeleteCustomWorkTimeSettingsAsync(user.Id, cancellationToken).ConfigureAwait(false);

            await _dbContext.UserGroup
                .Where(g => g.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await _dbContext.UserServerEvent
                .Where(e => e.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await _dbContext.UserServerSetting
                .Where(e => e.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await _dbContext.VisibleTagUserTag
                .Where(e => e.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await _dbContext.UserPersonalPreferenceSetting
                .Where(e => e.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await _dbContext.UserTag
                .Where(e => e.UserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);

            await (await _dbContext.GetQueryableAsync<ServerSettingPatch>(cancellationToken).ConfigureAwait(false))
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
            var customWorkTimeSettings = await _dbContext.CustomWorkTimeSettings.FirstOrDefaultAsync(x => x.UserId == userId, cancellationToken).ConfigureAwait(false);
            if (customWorkTimeSettings?.FixedLargeContext?.Id is { } fixedLargeContextId)
            {
                // The reference is cleared and saved before the FixedLargeContext row is deleted,
                // so the settings row no longer points at the row being removed.
                customWorkTimeSettings.FixedLargeContext = null;
                await _dbContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
                await _dbContext.FixedLargeContexts.Where(x => x.Id == fixedLargeContextId).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
        {
            // Activities are deleted before their timelines because each activity is filtered
            // through its parent Timeline.
            await _dbContext.TimelineActivities.Where(x => x.Timeline!.UserId == userId).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
            await _dbContext.Timelines.Where(x => x.UserId == userId).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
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

        public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default)
        {
            // The same job as GetUserIdToAllowedOperationsAsync, which builds the sets from the
            // authentication type, the current user and the licence's user limit.
            return await GetUserIdToAllowedOperationsAsync(currentUserId, users, cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation serverUserOperation, CancellationToken cancellationToken = default)
        {
            // Uses the same per-user evaluation as GetAllowedOperationsAsync and reports whether
            // the requested operation is in the resulting set.
            return await CheckOperationAsync(currentUserId, user, serverUserOperation, cancellationToken).ConfigureAwait(false);
        }
    }
}
