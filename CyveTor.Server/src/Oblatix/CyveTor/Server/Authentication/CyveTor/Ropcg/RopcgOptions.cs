/*
 * Holds the exact request path that RopcgMiddleware treats as its token endpoint.
 */
namespace Oblatix.CyveTor.Server.Authentication.CyveTor.Ropcg;

public class RopcgOptions
{
  public string TokenPath { get; set; }
}
