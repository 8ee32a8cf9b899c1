/*
 * Thrown when an argument of a job is not valid for what it names; the server answers 400.
 */
namespace Oblatix.CyveTor.Shared;

public class ArgumentValidationException(string message) : OperationValidationException(message);
