/*
 * Tells from a snapshot of the current scope whether it is a tenant's, as it is under
 * multitenancy.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public static class MultitenancySnapshotExtensions
{
    public static bool MultitenancyEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Scope != SettingsScopes.Global;
}
