/*
 * Readers of the plug-in's settings from a settings snapshot, each from its own key: the plug-in
 * settings, the earliest day to sync, and (in a user's scope) the user's ConnectWise member. A
 * missing key gives null.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Settings;

public static class ConnectWiseSettingsSnapshotExtensions
{
    public const string SettingsKey = "connectWise.settings";
    public const string SyncStartDateKey = "connectWise.syncStartDate";
    public const string UserKey = "connectWise.user";

    public static ConnectWiseSettings? GetConnectWiseSettings(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<ConnectWiseSettings>(SettingsKey);

    public static DateOnly? GetConnectWiseSyncStartDate(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<DateOnly?>(SyncStartDateKey);

    public static ConnectWiseUser? GetConnectWiseUser(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<ConnectWiseUser>(UserKey);
}
