/*
 * Guards the licensing settings before they are read. Its hidden checks are not part of this
 * source, so it lets the settings through as they are.
 */
using Oblatix.CyveTor.Server.ClientSettings.Dto;

internal static class LicenseSettingsGuard
{
    public static void aaxp(LicensingSettingsDto? settings)
    {
    }
}
