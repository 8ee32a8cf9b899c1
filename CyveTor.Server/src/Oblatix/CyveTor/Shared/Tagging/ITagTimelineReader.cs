/*
 * Finds a user's tag timeline of the given access type.
 */
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.Tagging;

public interface ITagTimelineReader
{
    /// <summary>
    /// The owner's tag timeline kept where the access type says (Server: the server tag timeline),
    /// or null when the owner has none.
    /// </summary>
    Task<Timeline?> GetTagTimelineAsync(int ownerId, TimelineAccessType accessType, CancellationToken cancellationToken = default);
}
