/*
 * Request body for applying a license: LicenseType is "license" or "trial", and name and key are
 * read only for "license".
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

public class LicensePostViewModel
{
    public string? LicenseType { get; set; }
    public string? LicenseName { get; set; }
    public string? LicenseKey { get; set; }
}
