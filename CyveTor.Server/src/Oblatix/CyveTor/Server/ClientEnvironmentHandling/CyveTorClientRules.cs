/*
 * Rules on the tracker clients: a CyveTor client that does not say (by a "MultiMethod" comment
 * in its User-Agent) that it signs in with the multi-method sign-in is an old client.
 */
namespace Oblatix.CyveTor.Server.ClientEnvironmentHandling;

public static class CyveTorClientRules
{
    public static bool IsCyveTorClientWithoutMultiMethodSupport(ClientEnvironment clientEnvironment)
        => clientEnvironment.ClientName == "CyveTor" && !clientEnvironment.Comments.Contains("MultiMethod");
}
