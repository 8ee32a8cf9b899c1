/*
 * The key that names a timeline. A user's own activity timeline is keyed by the user's id.
 */
namespace Oblatix.CyveTor.Shared.Timelines;

public record TimelineKey(string Value)
{
    public TimelineKey(int userId) : this(userId.ToString(System.Globalization.CultureInfo.InvariantCulture))
    {
    }

    public override string ToString() => Value;
}
