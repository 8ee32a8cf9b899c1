/*
 * A change of server settings made for one user.
 */
namespace Oblatix.CyveTor.Server.Settings;

public class ServerSettingPatch
{
    public int Id { get; set; }
    public int UserId { get; set; }
}
