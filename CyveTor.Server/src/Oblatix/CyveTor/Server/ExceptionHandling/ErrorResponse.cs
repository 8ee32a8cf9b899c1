/*
 * An error answer: the code that names the error.
 */
namespace Oblatix.CyveTor.Server.ExceptionHandling;

public record ErrorResponse(string Error);
