/*
 * A tag that a user sees.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class VisibleTagUserTag
{
    public int Id { get; set; }
    public int UserId { get; set; }
}
