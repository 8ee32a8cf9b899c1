/*
 * Runs the following work as the given user context until the returned scope is disposed.
 */
namespace Oblatix.CyveTor.Server.Security;

public interface IUserContextScopeFactory
{
    UserContextScope Create(OperatingUserContext userContext);
}
