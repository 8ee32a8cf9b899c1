/*
 * Thrown when the caller's token does not allow an operation; the server answers 403.
 */
namespace Oblatix.CyveTor.Shared.Security;

public class UnauthorizedOperationException(Operation operation)
    : Exception($"The operation {operation} is not allowed.");
