/*
 * Thrown when what a request names does not exist; the server answers 404.
 */
namespace Oblatix.CyveTor.Shared;

public class NotFoundException(string message) : Exception(message);
