/*
 * Gives the allowed operations of each of many users through one user builder.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public class UsersAllowedOperationsBuilder(UserAllowedOperationsBuilder userAllowedOperationsBuilder)
{
    public IReadOnlySet<ServerUserOperation> Build(ServerUser user) => userAllowedOperationsBuilder.Build(user);

    public IReadOnlySet<ServerUserOperation> GetAllowedOperations(ServerUser user) => Build(user);
}
