/*
 * Holds the user context of the current asynchronous flow. A scope sets it and, when disposed,
 * puts back the one that was there before.
 */
namespace Oblatix.CyveTor.Server.Security;

public sealed class UserContextScope : IDisposable, IAsyncDisposable
{
    private static readonly AsyncLocal<OperatingUserContext?> CurrentContext = new();
    private readonly OperatingUserContext? _previous;

    public static OperatingUserContext? Current => CurrentContext.Value;

    public UserContextScope(OperatingUserContext userContext)
    {
        _previous = CurrentContext.Value;
        CurrentContext.Value = userContext;
    }

    public void Dispose() => CurrentContext.Value = _previous;

    public ValueTask DisposeAsync()
    {
        Dispose();
        return ValueTask.CompletedTask;
    }
}
