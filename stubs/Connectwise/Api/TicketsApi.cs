/*
 * Stand-in for the ConnectWise Manage SDK's service ticket API, served from the in-memory store of the
 * configuration's base path: a paged, filtered read, and a create to seed data.
 */
using Connectwise.Client;
using Connectwise.Model;

namespace Connectwise.Api;

public class TicketsApi
{
    private readonly Table<Ticket> _table;

    public TicketsApi(Configuration configuration) => _table = InMemoryStore.Table<Ticket>(configuration);

    public Task<List<Ticket>> GetTicketsAsync(string conditions = null, int? page = null, int? pageSize = null, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Query(conditions, page, pageSize));

    public Task<Ticket> PostTicketAsync(Ticket item, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Add(item));
}
