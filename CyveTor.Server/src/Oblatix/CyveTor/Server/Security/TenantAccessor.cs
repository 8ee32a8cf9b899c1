/*
 * Reads the tenant from the current user context: under multitenancy the signed-in user's own,
 * else the one tenant of the server.
 */
using Oblatix.CyveTor.Shared.Multitenancy;

namespace Oblatix.CyveTor.Server.Security;

public class TenantAccessor(IMultitenancySettings multitenancySettings) : ITenantAccessor
{
    public Tenant Tenant => new(multitenancySettings.Enabled ? UserContextScope.Current?.User?.UserId : null);
}
