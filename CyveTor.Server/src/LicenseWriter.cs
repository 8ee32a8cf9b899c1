/*
 * Writes a licence key, as its key string, into the licensing section of the global client
 * settings through a global updater.
 */
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.SettingsIntegration;

internal class LicenseWriter
{
    private readonly GlobalAppSettings appSettings;

    public LicenseWriter(GlobalAppSettings appSettings)
    {
        this.appSettings = appSettings;
    }

    public async Task SetLicenseAsync(LicenseKey license, CancellationToken cancellationToken)
    {
        var keyString = license.ToKeyString();
        using var updater = await appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        var clientSettings = updater.GetClientSettings().DeserializeGlobal() ?? new ClientSettingsDto();
        clientSettings.Licensing ??= new LicensingSettingsDto();
        clientSettings.Licensing.License = keyString;
        updater.Update(ClientSettingsSnapshotExtensions.ClientSettingsKey, clientSettings);
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
