/*
 * Suffix whose closing text DataProvider's marked-entry condition matches.
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA;

public static class CyveTorMarker
{
  public const string Value = " [CyveTor]";
}
