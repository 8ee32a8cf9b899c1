/*
 * Links a user to a team.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class UserTeam
{
    public int UserId { get; set; }
    public int TeamId { get; set; }
}
