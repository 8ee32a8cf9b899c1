/*
 * Gives the tenant of the current work.
 */
namespace Oblatix.CyveTor.Shared.Multitenancy;

public interface ITenantAccessor
{
    Tenant Tenant { get; }
}
