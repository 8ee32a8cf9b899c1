/*
 * Marks a named piece of work as a diagnostics activity that ends when the returned scope is
 * disposed. With no listener attached, no activity is made and the scope is null.
 */
using System.Diagnostics;

namespace Oblatix.CyveTor.Shared.Profiling;

public static class Profiler
{
    private static readonly ActivitySource Source = new("Oblatix.CyveTor");

    public static IDisposable? Task(string name, object? data = null)
    {
        var activity = Source.StartActivity(name);
        if (data != null)
        {
            activity?.SetTag("data", data);
        }

        return activity;
    }
}
