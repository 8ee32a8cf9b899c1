/*
 * Writes an information message to a logger.
 */
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server;

public static class LoggerExtensions
{
    public static void Info(this ILogger logger, string message) => logger.LogInformation("{Message}", message);
}
