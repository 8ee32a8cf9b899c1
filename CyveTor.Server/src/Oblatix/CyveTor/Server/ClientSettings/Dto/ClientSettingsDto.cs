/*
 * The client settings kept in the global settings, as far as the server reads them: the licensing
 * section.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

public class ClientSettingsDto
{
    public LicensingSettingsDto? Licensing { get; set; }
}
