/*
 * Looks up a user by type and key or by id, saves the caller's user over the single match or deletes
 * it. After a delete is saved, the saved user is passed to RemoveAllUserReferencesAsync. Custom
 * work-time entries are removed from the shared app settings through an updater whose scope
 * depends on whether multitenancy is on. User-type timelines whose key matches the user id are
 * deleted one by one.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.ServerUsers;
using Oblatix.CyveTor.Shared.SiteSettings;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Server.Settings;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Profiling;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task<ServerUser> SaveAsync(ServerUser serverUser, CancellationToken cancellationToken = default)
        {
            // SingleOrDefault below throws if this type-and-key query matches more than one user;
            // with no match the method returns null without saving.
            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(serverUser.UserType, serverUser.UserKey), cancellationToken).ConfigureAwait(false);
            var user = users.SingleOrDefault();

            if (user == null)
            {
                return null;
            }

            // The caller's user is saved over the stored match and returned.
            var updatedUser = serverUser with { Id = user.Id };

            return await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);
        }

        public async Task DeleteAsync(int userId, CancellationToken cancellationToken = default)
        {
            using var _ = Profiler.Task("UserService.Delete");

            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken)
                .ConfigureAwait(false);

            var user = users.SingleOrDefault();

            // Already deleted users return early, so repeating a delete does not run the reference
            // cleanup again.
            if (user == null || user.Deleted)
                return;

            var deletedUser = await _userDatabase.SaveAsync(user.Delete(), cancellationToken).ConfigureAwait(false);

            // Reference cleanup runs only when the save returned a user.
            if (deletedUser != null)
            {
                await RemoveAllUserReferencesAsync(deletedUser, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task DeleteUserCustomWorkTimes(int userId, CancellationToken cancellationToken = default)
        {
            // The snapshot only decides which updater to open; all edits go through the updater,
            // which is disposed when the method ends.
            var globalAppSettings = _globalAppSettings.GetSnapshot();

            using var globalAppSettingsUpdater = globalAppSettings.MultitenancyEnabled()
                ? await _globalAppSettings.GetUpdaterAsync()
                : await _globalAppSettings.GetUpdaterForGlobalScopeAsync();

            var workTimesCustomWorkTime = globalAppSettingsUpdater.GetWorkTimeCustomWorkTime();
            var userCustomWorkTimesToDelete = workTimesCustomWorkTime.Where(t => t.UserKey == new UserKey(userId)).ToArray();

            // For userId 7, entries whose UserKey equals new UserKey(7) are removed; when there
            // are none, nothing is set or committed.
            if (userCustomWorkTimesToDelete.Any())
            {
                workTimesCustomWorkTime.RemoveRange(userCustomWorkTimesToDelete);
                globalAppSettingsUpdater.SetWorkTimeCustomWorkTime(workTimesCustomWorkTime);
                await globalAppSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task DeleteTimelinesAsync(int userId, CancellationToken cancellationToken = default)
        {
            var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);

            var removeTimelines = timelines.Where(t =>
                t.TimelineType == TimelineType.User && t.TimelineKey == new TimelineKey(userId));

            // Timelines are deleted one after another, each awaited before the next starts.
            foreach (var timeline in removeTimelines)
            {
                await _timelineService.DeleteTimelineAsync(timeline.TimelineKey, "DeleteUser", cancellationToken: cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
