/*
 * Runs every startup service once as the server starts, in registration order and as the system.
 * A service that fails is logged with its error and the server goes on.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.StartupServices;

public class StartupServicesRunner(
    IEnumerable<IStartupService> startupServices,
    IUserContextScopeFactory userContextScopeFactory,
    ILogger<StartupServicesRunner> logger) : IHostedService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        using var _ = userContextScopeFactory.Create(OperatingUserContext.CreateSystem(UserContextSource.Startup));
        foreach (var startupService in startupServices)
        {
            try
            {
                await startupService.StartAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Startup service {StartupService} failed", startupService.GetType().Name);
            }
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        foreach (var startupService in startupServices)
        {
            await startupService.StopAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
