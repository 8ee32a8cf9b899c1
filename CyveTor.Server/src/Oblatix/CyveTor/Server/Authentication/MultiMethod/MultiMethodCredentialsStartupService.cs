/*
 * At startup, waits for the multi-method keys to be loaded or created, so Keys can be read
 * afterwards.
 */
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Authentication.MultiMethod;

/// <summary>
///     Ensures the multi-method signing and encryption keys are loaded, creating and storing them when they don't
///     exist yet so they remain stable across restarts.
/// </summary>
public class MultiMethodCredentialsStartupService : IStartupService
{
    private readonly MultiMethodCredentialProvider _credentials;

    public MultiMethodCredentialsStartupService(MultiMethodCredentialProvider credentials)
    {
        _credentials = credentials;
    }

    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // Any failure while loading or saving the keys propagates out of this call, so Success is
        // returned only when the keys are set.
        await _credentials.EnsureKeysAsync(cancellationToken).ConfigureAwait(false);
        return StartupServiceStartResult.Success;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
