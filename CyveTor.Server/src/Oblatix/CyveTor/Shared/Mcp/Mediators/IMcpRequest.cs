/*
 * Marks a request that the MCP mediator hands to its one handler: with the response type that
 * the handler answers, or with none for a request that only does its work.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Mediators;

public interface IMcpRequest<TResponse>;

public interface IMcpRequest;
