/*
 * A store that can delete all the data that it keeps for the current tenant.
 */
namespace Oblatix.CyveTor.Server.Plugins;

public interface ITenantDataDeleter
{
    Task DeleteAllForTenantAsync(CancellationToken cancellationToken = default);
}
