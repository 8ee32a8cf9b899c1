/*
 * An event of the server that concerns a user.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class UserServerEvent
{
    public int Id { get; set; }
    public int UserId { get; set; }
}
