/*
 * Response describing the installed license. For a trial only LicenseType and Quantity are set,
 * and for a paid license the name, key, upgrade expiry and hash are set too.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

public class LicenseViewModel
{
    public string? LicenseType { get; set; }
    public string? LicenseName { get; set; }
    public string? LicenseKey { get; set; }
    public DateTime? FreeUpgradeExpirationDate { get; set; }
    public int? Quantity { get; set; }
    public string? LicenseKeyHash { get; set; }
}
