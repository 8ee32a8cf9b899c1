/*
 * Merges one timeline's tags into its owner's server tag timeline and then deletes the source
 * timeline. After the Manage check, the source is loaded by key and the owner's server tag
 * timeline is looked up. A missing source throws NotFoundException. A missing tag timeline, or a
 * source that is itself that tag timeline, throws OperationValidationException. The import runs
 * under an update lock on the target, and the source is locked and deleted only after that lock is
 * released.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class MyTimelinesControllerService(
        ITimelineService timelineService,
        ITagTimelineReader tagTimelineReader,
        TagImportService tagImportService,
        TimelineLockService timelineLockService,
        IAuthorizationTokenAccessor authorizationTokenAccessor)
{
    private readonly ITimelineService _timelineService = timelineService;
    private readonly ITagTimelineReader _tagTimelineReader = tagTimelineReader;
    private readonly TagImportService _tagImportService = tagImportService;
    private readonly TimelineLockService _timelineLockService = timelineLockService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor = authorizationTokenAccessor;

    public async Task MergeTimelineIntoServerTagTimelineAsync(string sourceTimelineKey, CancellationToken cancellationToken)
    {
        // This runs before any lookup or lock is taken.
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.Manage);

        var sourceTimeline = await _timelineService.GetTimelineAsync(sourceTimelineKey, CancellationToken.None).ConfigureAwait(false)
                ?? throw new NotFoundException($"Timeline {sourceTimelineKey} not found!");

        var serverTagTimeline = await _tagTimelineReader
                .GetTagTimelineAsync(sourceTimeline.OwnerId, TimelineAccessType.Server, cancellationToken)
                .ConfigureAwait(false)
            ?? throw new OperationValidationException($"Server tag timeline for user {sourceTimeline.OwnerId} not found!");

        // Without this check, a merge into itself would import its own tags and then delete the
        // target at the delete step below.
        if (serverTagTimeline.TimelineKey == sourceTimeline.TimelineKey)
            throw new OperationValidationException("Cannot merge same timeline!");

        // We are locking timelines in sequence, not to cause race condition between two locks.
        using (await _timelineLockService.LockTimelineForUpdateAsync(serverTagTimeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false))
        {
            await _tagImportService.ImportFromTimelineAsync(serverTagTimeline, sourceTimeline, TagMode.Auto, cancellationToken).ConfigureAwait(false);
        }

        using (await _timelineLockService.LockTimelineForUpdateAsync(sourceTimeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false))
        {
            // This line is reached only if the import did not throw, so a failed import leaves the
            // source timeline in place.
            await _timelineService.DeleteTimelineAsync(sourceTimeline.TimelineKey, "Merged into server tag timeline", null, cancellationToken).ConfigureAwait(false);
        }
    }
}
