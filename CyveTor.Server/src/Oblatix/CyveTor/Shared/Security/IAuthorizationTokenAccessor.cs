/*
 * Gives the authorization token of the current caller.
 */
namespace Oblatix.CyveTor.Shared.Security;

public interface IAuthorizationTokenAccessor
{
    AuthorizationToken Token { get; }
}
