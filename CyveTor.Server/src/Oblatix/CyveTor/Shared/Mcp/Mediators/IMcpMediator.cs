/*
 * Sends an MCP tool's request to the one handler registered for its type.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Mediators;

public interface IMcpMediator
{
    Task<TResponse> SendAsync<TResponse>(IMcpRequest<TResponse> request, CancellationToken cancellationToken = default);

    Task SendAsync(IMcpRequest request, CancellationToken cancellationToken = default);
}
