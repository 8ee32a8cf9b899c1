/*
 * Reads and deletes timelines.
 */
namespace Oblatix.CyveTor.Shared.Timelines;

public interface ITimelineService
{
    /// <summary>
    /// The timeline with this key, or null.
    /// </summary>
    Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken = default);

    Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes the timeline and its activities; the reason and the deleting user are logged.
    /// </summary>
    Task DeleteTimelineAsync(TimelineKey timelineKey, string reason, int? deletedByUserId = null, CancellationToken cancellationToken = default);
}
