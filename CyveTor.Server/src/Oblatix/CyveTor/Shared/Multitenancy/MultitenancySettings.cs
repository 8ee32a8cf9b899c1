/*
 * Reads multitenancy from the setting Multitenancy:Enabled; it is off unless that setting turns it
 * on.
 */
using Microsoft.Extensions.Configuration;

namespace Oblatix.CyveTor.Shared.Multitenancy;

public class MultitenancySettings(IConfiguration configuration) : IMultitenancySettings
{
    public bool Enabled { get; } = configuration.GetValue<bool>("Multitenancy:Enabled");
}
