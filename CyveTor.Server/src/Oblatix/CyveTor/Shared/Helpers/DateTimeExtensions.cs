/*
 * Date helpers: the calendar date of a time, as it stands (no time zone conversion).
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class DateTimeExtensions
{
    public static DateOnly ToDateOnly(this DateTime dateTime) => DateOnly.FromDateTime(dateTime);
}
