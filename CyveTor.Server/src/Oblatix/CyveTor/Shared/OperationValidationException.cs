/*
 * Thrown when a requested operation can't be done on what it names; the server answers 400.
 */
namespace Oblatix.CyveTor.Shared;

public class OperationValidationException(string message) : Exception(message);
