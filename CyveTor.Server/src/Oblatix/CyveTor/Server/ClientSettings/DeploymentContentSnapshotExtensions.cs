/*
 * Reads the deployment content that a settings snapshot keeps under the key deploymentContent;
 * nothing stored reads as null.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.ClientSettings;

public static class DeploymentContentSnapshotExtensions
{
    public const string DeploymentContentKey = "deploymentContent";

    public static DeploymentFileDto? GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<DeploymentFileDto>(DeploymentContentKey);
}
