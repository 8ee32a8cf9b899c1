/*
 * Stand-in for the ConnectWise Manage SDK's "my member" API: the member whose keys the connection
 * uses. The in-memory server of the base path holds one; PutMyMemberInfoAsync sets it.
 */
using Connectwise.Client;
using Connectwise.Model;

namespace Connectwise.Api;

public class MyMemberInfosApi
{
    private readonly Table<MyMemberInfo> _table;

    public MyMemberInfosApi(Configuration configuration) => _table = InMemoryStore.Table<MyMemberInfo>(configuration);

    public Task<MyMemberInfo> GetMyMemberInfoAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Query(null, 1, 1).FirstOrDefault() ?? throw new KeyNotFoundException("No member is set for this connection"));

    public Task<MyMemberInfo> PutMyMemberInfoAsync(MyMemberInfo member, CancellationToken cancellationToken = default)
    {
        _table.Clear();
        return Task.FromResult(_table.Add(member));
    }
}
