/*
 * The server's log for code that has no logger handed in; the start points it at the program's
 * logging.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Oblatix.CyveTor.Shared.Logging;

public static class ApplicationLog
{
    public static ILogger Logger { get; set; } = NullLogger.Instance;

    public static void WriteInfo(string message) => Logger.LogInformation("{Message}", message);
}
