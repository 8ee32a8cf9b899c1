/*
 * Where a tag timeline is kept when it is looked up for a user: on the server.
 */
namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

public enum TimelineAccessType
{
    Server
}
