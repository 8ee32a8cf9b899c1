/*
 * The licensing section of the client settings: the stored licence key string.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

public class LicensingSettingsDto
{
    public string? License { get; set; }
}
