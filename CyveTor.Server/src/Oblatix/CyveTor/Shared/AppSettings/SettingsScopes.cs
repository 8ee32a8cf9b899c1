/*
 * Names the scopes that settings are kept in: the server-wide one, one per user and one per
 * tenant.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public static class SettingsScopes
{
    public const string Global = "serverwide";

    public static string User(int userId) => $"user:{userId}";

    public static string Tenant(int tenantUserId) => $"tenant:{tenantUserId}";
}
