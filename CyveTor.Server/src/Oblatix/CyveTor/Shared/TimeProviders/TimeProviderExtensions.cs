/*
 * Reads the current time from a TimeProvider as a DateTime or as today's local date.
 */
namespace Oblatix.CyveTor.Shared.TimeProviders;

public static class TimeProviderExtensions
{
    /// <summary>
    /// The UTC time of the provider, marked with the given kind.
    /// </summary>
    public static DateTime GetUtcDateTimeNow(this TimeProvider timeProvider, DateTimeKind kind = DateTimeKind.Utc)
        => DateTime.SpecifyKind(timeProvider.GetUtcNow().UtcDateTime, kind);

    public static DateOnly GetLocalToday(this TimeProvider timeProvider)
        => DateOnly.FromDateTime(timeProvider.GetLocalNow().DateTime);
}
