/*
 * Writes an MVC action result (e.g. an ObjectResult, in the media type that the request accepts)
 * from outside MVC, such as from a middleware.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Routing;

namespace Oblatix.CyveTor.Server.Mime;

public static class ActionResultHttpContextExtensions
{
    public static Task WriteResultAsync<TResult>(this HttpContext context, TResult result) where TResult : IActionResult
    {
        var executor = context.RequestServices.GetRequiredService<IActionResultExecutor<TResult>>();
        return executor.ExecuteAsync(new ActionContext(context, context.GetRouteData(), new ActionDescriptor()), result);
    }
}
