/*
 * Stand-in for the ConnectWise Manage SDK's charge code API, served from the in-memory store of the
 * configuration's base path: a paged, filtered read, and a create to seed data.
 */
using Connectwise.Client;
using Connectwise.Model;

namespace Connectwise.Api;

public class ChargeCodesApi
{
    private readonly Table<ChargeCode> _table;

    public ChargeCodesApi(Configuration configuration) => _table = InMemoryStore.Table<ChargeCode>(configuration);

    public Task<List<ChargeCode>> GetChargeCodesAsync(string conditions = null, int? page = null, int? pageSize = null, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Query(conditions, page, pageSize));

    public Task<ChargeCode> PostChargeCodeAsync(ChargeCode item, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Add(item));
}
