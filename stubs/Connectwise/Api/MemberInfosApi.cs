/*
 * Stand-in for the ConnectWise Manage SDK's member list API, served from the in-memory store of the
 * configuration's base path: a paged, filtered read, and a create to seed data.
 */
using Connectwise.Client;
using Connectwise.Model;

namespace Connectwise.Api;

public class MemberInfosApi
{
    private readonly Table<MemberInfo> _table;

    public MemberInfosApi(Configuration configuration) => _table = InMemoryStore.Table<MemberInfo>(configuration);

    public Task<List<MemberInfo>> GetMemberInfosAsync(string conditions = null, int? page = null, int? pageSize = null, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Query(conditions, page, pageSize));

    public Task<MemberInfo> PostMemberInfoAsync(MemberInfo item, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Add(item));
}
