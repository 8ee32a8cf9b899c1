/*
 * A piece of work that runs once when the server starts, and is stopped when it stops.
 */
namespace Oblatix.CyveTor.Shared.StartupServices;

public interface IStartupService
{
    Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

    Task StopAsync(CancellationToken cancellationToken);
}
