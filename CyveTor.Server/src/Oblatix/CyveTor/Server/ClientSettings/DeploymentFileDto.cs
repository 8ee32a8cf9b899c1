/*
 * The deployment settings that the server hands to its clients as their settings file: the server
 * to connect to, and whether the clients may override the file.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;

namespace Oblatix.CyveTor.Server.ClientSettings;

public class DeploymentFileDto
{
    public SettingsServer? Server { get; set; }

    public string? _override { get; set; }
}
