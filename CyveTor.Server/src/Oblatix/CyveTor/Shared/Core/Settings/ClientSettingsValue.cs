/*
 * The client settings as stored JSON, read as the global client settings; nothing stored reads as
 * null.
 */
using Newtonsoft.Json;
using Oblatix.CyveTor.Server.ClientSettings.Dto;

namespace Oblatix.CyveTor.Shared.Core.Settings;

public record ClientSettingsValue(string? Json)
{
    public ClientSettingsDto? DeserializeGlobal() => Json == null ? null : JsonConvert.DeserializeObject<ClientSettingsDto>(Json);
}
