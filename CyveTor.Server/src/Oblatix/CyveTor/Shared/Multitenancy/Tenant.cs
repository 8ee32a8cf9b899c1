/*
 * The tenant that the current work runs for: under multitenancy each user is a tenant of its own,
 * else there is one tenant and UserId is null.
 */
namespace Oblatix.CyveTor.Shared.Multitenancy;

public record Tenant(int? UserId);
