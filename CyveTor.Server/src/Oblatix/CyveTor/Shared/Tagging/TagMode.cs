/*
 * How imported tags are written into a timeline. Auto: each tag interval of the source is added as
 * it is, unless the target already holds the same tag over the same interval.
 */
namespace Oblatix.CyveTor.Shared.Tagging;

public enum TagMode
{
    Auto
}
