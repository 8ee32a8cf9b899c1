/*
 * Outcome of checking a license key: either an error code string, or on success the free upgrade
 * expiry and quantity.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

public class LicenseCheckResult(string? errorMessage, DateTime? freeUpgradeExpirationDate, int? quantity)
{
    public string? ErrorMessage { get; } = errorMessage;
    public DateTime? FreeUpgradeExpirationDate { get; } = freeUpgradeExpirationDate;
    public int? Quantity { get; } = quantity;

    /// <summary>
    /// Null carries no error and no data, and the controller returns it to callers without
    /// ModifySettings rights.
    /// </summary>
    public static LicenseCheckResult Null = new(null, null, null);
    public static LicenseCheckResult InvalidLicenseKey = new("Invalid", null, null);
    public static LicenseCheckResult Expired = new("Expired", null, null);
    public static LicenseCheckResult SHA1NotSupported = new("SHA1NotSupported", null, null);
}
