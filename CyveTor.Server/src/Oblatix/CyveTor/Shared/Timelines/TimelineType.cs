/*
 * What a timeline holds: a user's tracked activities, a tag timeline kept on the device, the tag
 * timeline kept on the server, or the user's auto tag settings.
 */
namespace Oblatix.CyveTor.Shared.Timelines;

public enum TimelineType
{
    User,
    Tag,
    ServerTag,
    AutoTag
}
