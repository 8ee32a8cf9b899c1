/*
 * Checks the mailing helpers against fixed expected values. It covers the caption built for each
 * date range type, the stored and response forms of the recipient type, and how a report subject
 * chooses between a team and a user. It uses a settings object and an optional personal recipient
 * for that last check.
 */
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Mailing.EmailReport;
using Oblatix.CyveTor.Server.Mailing.Settings;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace CyveTor.Server.Tests.SmallParts;

public class MailingTests
{
    /// <summary>
    /// A Monday-to-Sunday week shared by every caption case, so each range type formats the same
    /// interval.
    /// </summary>
    static readonly Interval<DateOnly> Range = new(new DateOnly(2024, 3, 4), new DateOnly(2024, 3, 10));

    [Theory]
    [InlineData(MailingDateRangeType.Year, "year 2024")]
    [InlineData(MailingDateRangeType.Week, "week Mon, Mar 04, 2024 - Sun, Mar 10, 2024")]
    [InlineData(MailingDateRangeType.Month, "March, 2024")]
    [InlineData(MailingDateRangeType.Day, "Mon, Mar 04, 2024")]
    [InlineData(MailingDateRangeType.Custom, "Mon, Mar 04, 2024 - Sun, Mar 10, 2024")]
    public void DateRangeCaption(MailingDateRangeType type, string expected)
    {
        // Only the two lowercase words are supplied: the year and week captions start with them,
        // while the month, day and custom captions need no translated text.
        var translation = new Translation(new Dictionary<string, string> { ["yearLowercase"] = "year", ["weekLowercase"] = "week" });
        Assert.Equal(expected, DateRangeHelper.Format(type, Range, translation));
    }

    [Fact]
    public void UnknownDateRangeTypeThrows() =>
        Assert.Throws<ArgumentException>(() => DateRangeHelper.FormatWithoutText((MailingDateRangeType)99, Range));

    [Fact]
    public void RecipientTypeConvertsBothWays()
    {
        var stored = EmailReportRecipientTypeFormatter.FormatEmailReportRecipientType(EmailReportRecipientType.Personal);
        // The stored form keeps the member name's casing, and parsing is case-sensitive, as the
        // lowercase input in the next test shows.
        Assert.Equal("Personal", stored);
        var parsed = EmailReportRecipientTypeFormatter.ParseEmailReportRecipientType(stored);
        Assert.Equal(EmailReportRecipientType.Personal, parsed);
        // Round trip through the response enum and back must give the same member.
        Assert.Equal(parsed, EmailReportRecipientTypeFormatter.FromResponseEnum(EmailReportRecipientTypeFormatter.ToResponseEnum(parsed)));
        // A null stored value parses to null instead of throwing.
        Assert.Null(EmailReportRecipientTypeFormatter.ParseEmailReportRecipientType(null));
    }

    [Fact]
    public void UnknownRecipientTypeThrows()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => EmailReportRecipientTypeFormatter.ParseEmailReportRecipientType("personal"));
        // An undefined member cast from 9 cannot be mapped to the response enum.
        Assert.Throws<ArgumentOutOfRangeException>(() => EmailReportRecipientTypeFormatter.ToResponseEnum((EmailReportRecipientType)9));
    }

    /// <summary>
    /// Expected rule across the rows: a personal recipient id becomes the user id with no team.
    /// Team 3 and recipient 7 give (null, 7). Without one, team 3 is kept with no user, and team 0
    /// falls back to the settings' user id 5.
    /// </summary>
    [Theory]
    [InlineData(3, null, 7, null, 7)]
    [InlineData(3, null, null, 3, null)]
    [InlineData(0, 5, null, null, 5)]
    public void Subject(int teamId, int? userId, int? personalRecipientId, int? expectedTeamId, int? expectedUserId) =>
        Assert.Equal(new EmailReportSubject(expectedTeamId, expectedUserId),
            EmailReportSubject.Create(new EmailReportSettings { TeamId = teamId, UserId = userId }, personalRecipientId));
}
