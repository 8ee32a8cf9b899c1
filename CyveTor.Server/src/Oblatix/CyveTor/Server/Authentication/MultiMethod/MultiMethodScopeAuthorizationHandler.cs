/*
 * Lets a request meet the requirement only when one of its token's scopes equals the required
 * scope exactly.
 */
using Microsoft.AspNetCore.Authorization;
using OpenIddict.Abstractions;

namespace Oblatix.CyveTor.Server.Authentication.MultiMethod;

/// <summary>
///     Authorizes endpoints by the scopes of the token they are called with.
/// </summary>
public class MultiMethodScopeAuthorizationHandler : AuthorizationHandler<MultiMethodScopeRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context,
        MultiMethodScopeRequirement requirement)
    {
        // The match is case-sensitive. When it fails, the requirement is neither met nor failed,
        // so other handlers can still decide.
        if (context.User.GetScopes().Contains(requirement.Scope, StringComparer.Ordinal))
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}
