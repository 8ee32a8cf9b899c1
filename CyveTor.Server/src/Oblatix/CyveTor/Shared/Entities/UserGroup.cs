/*
 * Links a user to a group.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class UserGroup
{
    public int Id { get; set; }
    public int UserId { get; set; }
}
