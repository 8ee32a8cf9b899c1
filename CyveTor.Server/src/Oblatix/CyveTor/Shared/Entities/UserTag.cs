/*
 * Links a user to a tag.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class UserTag
{
    public int Id { get; set; }
    public int UserId { get; set; }
}
