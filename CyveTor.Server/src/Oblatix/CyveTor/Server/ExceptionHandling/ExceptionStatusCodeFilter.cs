/*
 * Answers the exceptions that stand for a refused request with their HTTP status instead of a
 * server error.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.ExceptionHandling;

public class ExceptionStatusCodeFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        int? statusCode = context.Exception switch
        {
            UnauthorizedOperationException => 403,
            NotFoundException => 404,
            OperationValidationException => 400,
            _ => null
        };

        if (statusCode != null)
        {
            context.Result = new ObjectResult(new { error = context.Exception.Message }) { StatusCode = statusCode };
            context.ExceptionHandled = true;
        }
    }
}
