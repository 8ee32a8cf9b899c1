/*
 * Whether the server keeps a tenant per user.
 */
namespace Oblatix.CyveTor.Shared.Multitenancy;

public interface IMultitenancySettings
{
    bool Enabled { get; }
}
