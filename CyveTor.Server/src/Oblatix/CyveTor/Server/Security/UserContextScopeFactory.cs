/*
 * Makes user context scopes.
 */
namespace Oblatix.CyveTor.Server.Security;

public class UserContextScopeFactory : IUserContextScopeFactory
{
    /// <summary>
    /// Each call sets the given context as current until the returned scope is disposed.
    /// </summary>
    public UserContextScope Create(OperatingUserContext userContext) => new(userContext);
}
