/*
 * Reads the client settings that a settings snapshot keeps under the key clientSettings.
 */
using Oblatix.CyveTor.Shared.Core.Settings;

namespace Oblatix.CyveTor.Shared.AppSettings.SettingsIntegration;

public static class ClientSettingsSnapshotExtensions
{
    public const string ClientSettingsKey = "clientSettings";

    public static ClientSettingsValue GetClientSettings(this IGlobalAppSettingsSnapshot snapshot)
        => new(snapshot.GetJson(ClientSettingsKey));
}
