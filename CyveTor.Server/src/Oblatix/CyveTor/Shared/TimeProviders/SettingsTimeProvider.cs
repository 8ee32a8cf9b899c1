/*
 * The clock that settings and user records are stamped with.
 */
namespace Oblatix.CyveTor.Shared.TimeProviders;

public static class SettingsTimeProvider
{
    public static TimeProvider Current { get; } = TimeProvider.System;
}
