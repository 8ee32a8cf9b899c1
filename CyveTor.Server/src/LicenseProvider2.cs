/*
 * Reads the licensing section of the global client settings, parses the stored key and turns it
 * into license information. A missing or blank key, or a null result from the factory, yields
 * null. A free marker returns a fixed value without asking the factory. Otherwise the trimmed
 * product code and serial number go to the factory, and the key and its details together form the
 * result.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Server.Licensing;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.SettingsIntegration;
using Oblatix.CyveTor.Shared.Core.Settings;

internal class LicenseProvider2
{
    private readonly GlobalAppSettings appSettings;
    private readonly ILicenseDetailsFactory licenseDetailsFactory;

    public LicenseProvider2(GlobalAppSettings appSettings, ILicenseDetailsFactory licenseDetailsFactory)
    {
        this.appSettings = appSettings;
        this.licenseDetailsFactory = licenseDetailsFactory;
    }

    public LicenseInfo GetLicense()
    {
        // Both lookups are null-conditional, so absent settings pass on as a null license string.
        var clientSetting = appSettings.GetSnapshotForGlobalScope(null, false).GetClientSettings().DeserializeGlobal();
        var settings = clientSetting?.Licensing;
        LicenseSettingsGuard.aaxp(settings);
        var serializedLicense = LicenseKey.Parse(settings?.License);
        if (serializedLicense == null) return null;

        if (serializedLicense.Status == LicenseStatus.None)
        {
            return LicenseInfo.vnu;
        }

        var license = licenseDetailsFactory.ValidateLicense(serializedLicense.ProductCode, serializedLicense.SerialNumber);
        if (license == null) return null;

        return new LicenseInfo(serializedLicense, license);
    }

    /// <summary>
    /// The same job as GetLicense, under the name that the users code reads it by.
    /// </summary>
    public LicenseInfo TryReadLicensePermissions() => GetLicense();

    /// <summary>
    /// Stands for the installed licence in the users it counts: the hash of its key, or null
    /// without a licence.
    /// </summary>
    public string GetAuthenticityToken()
        => GetLicense()?.LicenseTrial.Label;
}
