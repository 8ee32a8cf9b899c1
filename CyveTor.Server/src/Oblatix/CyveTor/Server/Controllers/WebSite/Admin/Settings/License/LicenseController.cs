/*
 * Admin endpoints under ui-api/license that read the installed license, validate a key and apply a
 * key or revert to trial. Get and Check return null or LicenseCheckResult.Null to callers without
 * ModifySettings rights, while Post asserts that right. Check only validates through
 * ILicenseDetailsFactory, and only Post writes, through LicenseWriter.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution;
using Oblatix.CyveTor.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

[Route("ui-api/license")]
public class LicenseController : Controller
{
    private readonly ILicenseDetailsFactory _licenseDataProvider;
    private readonly LicenseProvider2 _licenseReader;
    private readonly LicenseWriter _licenseWriter;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        // These are resolved once at construction, and a missing registration makes
        // GetRequiredService throw here.
        _licenseDataProvider = serviceProvider.GetRequiredService<ILicenseDetailsFactory>();
        _licenseReader = serviceProvider.GetRequiredService<LicenseProvider2>();
        _licenseWriter = serviceProvider.GetRequiredService<LicenseWriter>();
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    [Authorize]
    [HttpGet]
    public LicenseViewModel? Get()
    {
        if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.ModifySettings))
            return null;

        var license = _licenseReader.GetLicense();
        if (license == null)
            return null;

        // A Status equal to its default value is reported as a trial, with only the seat count
        // filled in.
        if (license.License.Status == default)
            return new() { LicenseType = "trial", Quantity = license.LicenseTrial.MaxCount };

        return new()
        {
            LicenseType = "license",
            LicenseName = license.License.ProductCode,
            LicenseKey = license.License.SerialNumber,
            FreeUpgradeExpirationDate = license.LicenseTrial.ExpiryDate?.ToDateTime(TimeOnly.MinValue),
            Quantity = license.LicenseTrial.MaxCount,
            LicenseKeyHash = license.LicenseTrial.Label
        };
    }

    [Authorize]
    [HttpGet("check")]
    public LicenseCheckResult Check(string? licenseName, string? licenseKey)
    {
        if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.ModifySettings))
            return LicenseCheckResult.Null;

        try
        {
            // Name and key are trimmed first, so surrounding whitespace does not change the
            // result. A null restriction means the key was not accepted.
            var restrictions = _licenseDataProvider.ValidateLicense(licenseName?.Trim(), licenseKey?.Trim());
            if (restrictions is not null)
                return restrictions.IsEnabled ? LicenseCheckResult.Expired : new LicenseCheckResult(null, restrictions.ExpiryDate?.ToDateTime(TimeOnly.MinValue), restrictions.MaxCount);
            else
                return LicenseCheckResult.InvalidLicenseKey;
        }
        catch (SHA1EncryptionNotSupportedException)
        {
            // This exception from the factory becomes its own result instead of failing the
            // request.
            return LicenseCheckResult.SHA1NotSupported;
        }
    }

    [Authorize]
    [HttpPost]
    public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ModifySettings);

        LicenseKey license;
        // Only "license" and "trial" are handled. Any other or null type returns without writing,
        // so the current license stays as it is.
        switch (viewModel.LicenseType)
        {
            case "license":
                license = LicenseKey.Create(viewModel.LicenseName!, viewModel.LicenseKey!);
                break;
            case "trial":
                // Trial is selected by writing LicenseKey.Empty.
                license = LicenseKey.Empty;
                break;
            default:
                return;
        }
        await _licenseWriter.SetLicenseAsync(license, cancellationToken);
    }
}
