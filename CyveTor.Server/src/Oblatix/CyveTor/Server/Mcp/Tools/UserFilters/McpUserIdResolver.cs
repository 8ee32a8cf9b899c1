/*
 * Turns the user key that an MCP tool was given into that user's id. No key means the signed-in
 * user (null is given back); another user than the signed-in one may be read only by those who
 * may view reports.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Mcp.Tools.UserFilters;

public class McpUserIdResolver(IUserDatabase userDatabase, IUserAccessor userAccessor, IAuthorizationTokenAccessor authorizationTokenAccessor)
{
    public async Task<int?> ResolveAsync(string? userKey, CancellationToken cancellationToken = default)
    {
        if (userKey == null || userKey == userAccessor.User.UserKey)
        {
            return null;
        }

        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ReportsViewing);
        var users = await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        return users.FirstOrDefault(u => u.UserKey == userKey)?.Id ?? throw new NotFoundException($"No user has the key '{userKey}'.");
    }
}
