/*
 * Where an operating user context comes from.
 */
namespace Oblatix.CyveTor.Server.Security;

public enum UserContextSource
{
    Request,
    Startup,
    Scheduled
}
