/*
 * Awaits a task without returning to the captured context.
 */
using System.Runtime.CompilerServices;

namespace Oblatix.CyveTor.Shared.ExceptionHandling;

public static class TaskExtensions
{
    public static ConfiguredTaskAwaitable ConfigureAwaitFalse(this Task task) => task.ConfigureAwait(false);
}
