/*
 * What the current caller may do: the system and admins may do every operation, other users none
 * of the checked ones.
 */
namespace Oblatix.CyveTor.Shared.Security;

public class AuthorizationToken(bool isAdmin)
{
    public bool IsAuthorized(Operation operation) => isAdmin;

    public void AssertAuthorized(Operation operation)
    {
        if (!IsAuthorized(operation))
        {
            throw new UnauthorizedOperationException(operation);
        }
    }
}
