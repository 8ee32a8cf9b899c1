/*
 * Turns a mailing date range into a caption. Format adds a translated word before year and week
 * ranges, and FormatWithoutText produces only the date text, using invariant English formatting.
 */
using System;
using System.Globalization;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Mailing;

public static class DateRangeHelper
{
    public static string Format(MailingDateRangeType dateRangeType, Interval<DateOnly> range, Translation translation)
    {
        switch (dateRangeType)
        {
            case MailingDateRangeType.Year:
                // Month, day and custom ranges fall to the default branch and get no prefix; the
                // translated word is looked up in the translation's mapper by key.
                return translation.Mapper.GetValueOrDefault("yearLowercase") + " " + FormatWithoutText(dateRangeType, range);

            case MailingDateRangeType.Week:
                return translation.Mapper.GetValueOrDefault("weekLowercase") + " " + FormatWithoutText(dateRangeType, range);

            default:
                return FormatWithoutText(dateRangeType, range);
        }
    }

    public static string FormatWithoutText(MailingDateRangeType dateRangeType, Interval<DateOnly> range)
    {
        switch (dateRangeType)
        {
            case MailingDateRangeType.Year:
                return range.Start.Year.ToString();

            case MailingDateRangeType.Month:
                return $"{range.Start.ToString("MMMM", CultureInfo.InvariantCulture)}, {range.Start.Year}";

            case MailingDateRangeType.Week:
                // Week and custom ranges show both ends as weekday, month, two-digit day and year
                // joined by a dash, while day and year ranges use only Start.
                return range.Start.ToString("ddd, MMM dd, yyyy", CultureInfo.InvariantCulture) + " - " + range.End.ToString("ddd, MMM dd, yyyy", CultureInfo.InvariantCulture);

            case MailingDateRangeType.Day:
                return range.Start.ToString("ddd, MMM dd, yyyy", CultureInfo.InvariantCulture) ?? "";

            case MailingDateRangeType.Custom:
                return range.Start.ToString("ddd, MMM dd, yyyy", CultureInfo.InvariantCulture) + " - " + range.End.ToString("ddd, MMM dd, yyyy", CultureInfo.InvariantCulture);

            // Any enum value not listed here throws, including calls from Format, which delegates
            // to this method.
            default:
                throw new ArgumentException("Mail date range type not recognized.");
        }
    }
}
