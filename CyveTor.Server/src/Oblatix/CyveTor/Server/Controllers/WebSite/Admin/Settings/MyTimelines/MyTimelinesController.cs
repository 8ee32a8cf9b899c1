/*
 * Admin endpoints under ui-api/mytimelines: Get lists every timeline with its owner's username and
 * whether delete and merge are offered; Post merges a timeline into its owner's server tag
 * timeline through MyTimelinesControllerService. Both need the Manage operation. The owner's
 * server tag timeline is offered for neither; the others of an owner who has one may be merged.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

[Route("ui-api/mytimelines")]
public class MyTimelinesController(
        MyTimelinesControllerService myTimelinesControllerService,
        ITimelineService timelineService,
        ITagTimelineReader tagTimelineReader,
        IUserDatabase userDatabase,
        IAuthorizationTokenAccessor authorizationTokenAccessor) : Controller
{
    [Authorize]
    [HttpGet]
    public async Task<TimelineViewModel[]> Get(CancellationToken cancellationToken)
    {
        // The Manage check runs before any data is read.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.Manage);

        var timelines = await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
        // Owners are made distinct so each is looked up once, in the user query and in the loop
        // below.
        var ownerIds = timelines.Select(t => t.OwnerId).Distinct().ToArray();
        // Users marked as deleted are included, so their timelines still show a username; an owner
        // not found gives a null Username.
        var users = await userDatabase.GetAsync((UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }).WithUserIds(ownerIds), cancellationToken).ConfigureAwait(false);
        // A null value records an owner without a server tag timeline; the reads run one after
        // another, one per owner.
        var serverTagTimelineKeys = new Dictionary<int, TimelineKey?>();
        foreach (var ownerId in ownerIds)
        {
            var serverTagTimeline = await tagTimelineReader.GetTagTimelineAsync(ownerId, TimelineAccessType.Server, cancellationToken).ConfigureAwait(false);
            serverTagTimelineKeys[ownerId] = serverTagTimeline?.TimelineKey;
        }

        return timelines.Select(t =>
        {
            // The lookup can't miss, because the loop added every owner id taken from these
            // timelines.
            var serverTagTimelineKey = serverTagTimelineKeys[t.OwnerId];
            // For owner 7 with server tag timeline A and timelines A and B, A gets CanDelete and
            // CanMerge false, while B gets both true; for owner 9 with none, timeline C gets
            // CanDelete true and CanMerge false.
            var isServerTagTimeline = serverTagTimelineKey == t.TimelineKey;
            return new TimelineViewModel
            {
                Username = users.FirstOrDefault(u => u.Id == t.OwnerId)?.Username,
                TimelineKey = t.TimelineKey.Value,
                SchemaName = t.SchemaName,
                DisplayName = t.DisplayName,
                UpdatedUtcTime = t.UpdatedUtcTime,
                CurrentChangeId = t.CurrentChangeId,
                Version = t.Version,
                DeviceDisplayName = t.DeviceDisplayName,
                CanDelete = !isServerTagTimeline,
                CanMerge = serverTagTimelineKey != null && !isServerTagTimeline
            };
        }).ToArray();
    }

    [Authorize]
    [HttpPost("merge")]
    public async Task Post(string timelineKey, CancellationToken cancellationToken)
    {
        // The merge is done wholly by the service; the action returns an empty response once it
        // completes.
        await myTimelinesControllerService.MergeTimelineIntoServerTagTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
    }
}
