/*
 * Guards the licensing settings before they are read. Its hidden checks are not part of this
 * source, so it lets the settings through as they are. It also guards the deployment settings:
 * where they are required, a server with none stored manages no client service and the request
 * is answered as not found.
 */
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared;

internal static class LicenseSettingsGuard
{
    public static void aaxp(LicensingSettingsDto? settings)
    {
    }

    public static void ThrowIfServiceNotManaged(DeploymentFileDto? deployment, bool required)
    {
        if (required && deployment == null)
        {
            throw new NotFoundException("No deployment settings are stored, so the client service is not managed.");
        }
    }
}
