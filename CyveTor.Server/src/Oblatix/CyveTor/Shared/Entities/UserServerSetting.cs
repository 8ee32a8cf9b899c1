/*
 * A server setting kept for one user.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class UserServerSetting
{
    public int Id { get; set; }
    public int UserId { get; set; }
}
