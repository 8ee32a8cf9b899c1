/*
 * How a startup service's start ended.
 */
namespace Oblatix.CyveTor.Shared.StartupServices;

public sealed class StartupServiceStartResult
{
    public static readonly StartupServiceStartResult Success = new();

    private StartupServiceStartResult()
    {
    }
}
