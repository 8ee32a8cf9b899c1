/*
 * A personal preference of a user.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class UserPersonalPreferenceSetting
{
    public int Id { get; set; }
    public int UserId { get; set; }
}
