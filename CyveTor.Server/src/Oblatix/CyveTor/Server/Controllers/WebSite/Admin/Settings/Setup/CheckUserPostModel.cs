/*
 * Request body for checking a client user: the user name, and the password to test when
 * UpdateClientPassword is set.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup
{
    public class CheckUserPostModel
    {
        public string? ClientUsername { get; set; }
        public string? ClientPassword { get; set; }
        public bool UpdateClientPassword { get; set; }
    }
}
