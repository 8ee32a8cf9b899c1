/*
 * Handles one type of MCP mediator request, answering with its response or, for a request
 * without one, only doing its work.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Mediators;

public interface IMcpRequestHandler<in TRequest, TResponse> where TRequest : IMcpRequest<TResponse>
{
    Task<TResponse> HandleAsync(TRequest request, CancellationToken cancellationToken);
}

public interface IMcpRequestHandler<in TRequest> where TRequest : IMcpRequest
{
    Task HandleAsync(TRequest request, CancellationToken cancellationToken);
}
