/*
 * Makes a timeline filter for an operation: a timeline passes when its owner is a member of the
 * filters' team and among their users (where set), and the caller may view it. The system and
 * admins may view every timeline for the operation; any other caller only the timelines they own.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Timelines.Filtering;

public class TimelineFilterFactory(
    IDbContextFactory<ServerDbContext> dbContextFactory,
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    IUserAccessor userAccessor)
{
    public async Task<Func<Timeline, bool>> CreateAsync(Operation operation, TimelineFilters filters, CancellationToken cancellationToken = default)
    {
        var authorized = authorizationTokenAccessor.Token.IsAuthorized(operation);
        int? callerId = userAccessor.HasValue ? userAccessor.User.UserId : null;

        HashSet<int>? teamUserIds = null;
        if (filters.TeamId.HasValue)
        {
            await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            teamUserIds = (await db.UserTeam.Where(x => x.TeamId == filters.TeamId.Value).Select(x => x.UserId)
                .ToArrayAsync(cancellationToken).ConfigureAwait(false)).ToHashSet();
        }

        return timeline => (authorized || timeline.OwnerId == callerId)
                           && (teamUserIds == null || teamUserIds.Contains(timeline.OwnerId))
                           && (filters.UserIds == null || filters.UserIds.Contains(timeline.OwnerId));
    }
}
