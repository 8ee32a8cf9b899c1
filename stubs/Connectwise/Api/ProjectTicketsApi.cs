/*
 * Stand-in for the ConnectWise Manage SDK's project ticket API, served from the in-memory store of the
 * configuration's base path: a paged, filtered read, and a create to seed data.
 */
using Connectwise.Client;
using Connectwise.Model;

namespace Connectwise.Api;

public class ProjectTicketsApi
{
    private readonly Table<ProjectTicket> _table;

    public ProjectTicketsApi(Configuration configuration) => _table = InMemoryStore.Table<ProjectTicket>(configuration);

    public Task<List<ProjectTicket>> GetProjectTicketsAsync(string conditions = null, int? page = null, int? pageSize = null, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Query(conditions, page, pageSize));

    public Task<ProjectTicket> PostProjectTicketAsync(ProjectTicket item, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Add(item));
}
