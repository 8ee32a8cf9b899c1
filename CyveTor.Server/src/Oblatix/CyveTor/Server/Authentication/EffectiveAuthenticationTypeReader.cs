/*
 * Reads the authentication type from the setting AuthenticationType, CyveTor by default.
 */
using Microsoft.Extensions.Configuration;

namespace Oblatix.CyveTor.Server.Authentication;

public class EffectiveAuthenticationTypeReader(IConfiguration configuration) : IEffectiveAuthenticationTypeReader
{
    public string Value { get; } = configuration["AuthenticationType"] ?? "CyveTor";
}
