/*
 * Runs each request in the user context of the user that the bearer token signed in, so that the
 * user, tenant and authorization accessors see that user for the rest of the request.
 */
using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public class UserContextMiddleware(RequestDelegate next)
{
    public async Task Invoke(HttpContext context, UserContextFactory userContextFactory, IUserContextScopeFactory userContextScopeFactory)
    {
        if (context.Items[typeof(ServerUser)] is not ServerUser user)
        {
            await next(context);
            return;
        }

        var userContext = await userContextFactory.CreateAsync(user, context.RequestAborted).ConfigureAwait(false);
        await using var _ = userContextScopeFactory.Create(userContext);
        await next(context);
    }
}
