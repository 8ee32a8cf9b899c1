/*
 * The server's links, as paths on the server: the token path comes from RopcgOptions.
 */
using Microsoft.Extensions.Options;
using Oblatix.CyveTor.Server.Authentication.CyveTor.Ropcg;

namespace Oblatix.CyveTor.Server.Links;

public class Uris(IOptions<RopcgOptions> ropcgOptions) : IUris
{
    public string Token() => ropcgOptions.Value.TokenPath;
}
