/*
 * Sends each MCP request to the one handler that the program's container holds for its type.
 */
using Autofac;
using Oblatix.CyveTor.Shared.Mcp.Mediators;

namespace Oblatix.CyveTor.Server.Mcp.Mediators;

public class McpMediator(ILifetimeScope lifetimeScope) : IMcpMediator
{
    /// <summary>
    /// The handler interface is closed over the request's runtime type, not its static type, so a
    /// handler registered for the concrete request class is found. Resolve throws when no handler
    /// is registered. Because HandleAsync is called through reflection, an exception it throws
    /// before returning its task arrives wrapped in a TargetInvocationException.
    /// </summary>
    public Task<TResponse> SendAsync<TResponse>(IMcpRequest<TResponse> request, CancellationToken cancellationToken = default)
    {
        var handlerType = typeof(IMcpRequestHandler<,>).MakeGenericType(request.GetType(), typeof(TResponse));
        return (Task<TResponse>)handlerType.GetMethod("HandleAsync")!.Invoke(lifetimeScope.Resolve(handlerType), [request, cancellationToken])!;
    }

    /// <summary>
    /// This overload works the same way for requests that have no response, using the
    /// single-parameter handler interface.
    /// </summary>
    public Task SendAsync(IMcpRequest request, CancellationToken cancellationToken = default)
    {
        var handlerType = typeof(IMcpRequestHandler<>).MakeGenericType(request.GetType());
        return (Task)handlerType.GetMethod("HandleAsync")!.Invoke(lifetimeScope.Resolve(handlerType), [request, cancellationToken])!;
    }
}
