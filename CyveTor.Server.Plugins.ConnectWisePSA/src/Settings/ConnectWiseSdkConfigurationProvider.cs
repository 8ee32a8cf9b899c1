/*
 * Makes the ConnectWise SDK configuration from the plug-in's settings: the server URL is the base
 * path, the user name is "<company id>+<public key>" and the password is the decrypted private
 * key, as ConnectWise's API keys are used.
 */
using Connectwise.Client;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Settings;

public static class ConnectWiseSdkConfigurationProvider
{
    public static Configuration CreateConnectWiseApiConfigurationFromSettings(IGlobalAppSettingsSnapshot settings, IEncryptionService encryptionService)
    {
        var connectWiseSettings = settings.GetConnectWiseSettings();
        return new Configuration
        {
            BasePath = connectWiseSettings.ServerUrl,
            Username = $"{connectWiseSettings.CompanyId}+{connectWiseSettings.PublicKey}",
            Password = encryptionService.Decrypt(connectWiseSettings.EncryptedPrivateKey)
        };
    }
}
