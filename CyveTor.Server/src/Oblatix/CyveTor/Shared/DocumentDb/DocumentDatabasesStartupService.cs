/*
 * Configures every registered document database store once as the server starts, before the
 * stores are used.
 */
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Shared.DocumentDb;

public class DocumentDatabasesStartupService(IEnumerable<IDocumentDatabase> documentDatabases) : IStartupService
{
    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        foreach (var documentDatabase in documentDatabases)
        {
            documentDatabase.Configure();
        }

        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
