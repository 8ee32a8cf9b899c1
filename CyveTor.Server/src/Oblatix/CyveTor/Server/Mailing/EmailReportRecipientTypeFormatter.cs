/*
 * Converts the e-mail report recipient type between its enum, its stored string name and the UI
 * response model enum. Personal is the only mapped value. Null passes through every conversion as
 * null, and any other value throws ArgumentOutOfRangeException.
 */
using System;
using Oblatix.CyveTor.Server.Mailing.EmailReport;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

namespace Oblatix.CyveTor.Server.Mailing;

public class EmailReportRecipientTypeFormatter
{
    /// <summary>
    /// The string is the enum member name, so Format and Parse round-trip: Personal becomes
    /// "Personal" and back.
    /// </summary>
    public static string PersonalEmailReportRecipientType = nameof(EmailReportRecipientType.Personal);

    public static string? FormatEmailReportRecipientType(EmailReportRecipientType? reportSettingsType) => reportSettingsType switch
    {
        EmailReportRecipientType.Personal => PersonalEmailReportRecipientType,
        null => null,
        _ => throw new ArgumentOutOfRangeException(nameof(reportSettingsType), reportSettingsType, null)
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so a lowercase "personal" throws rather than parsing.
    /// </summary>
    public static EmailReportRecipientType? ParseEmailReportRecipientType(string? reportSettingsType) => reportSettingsType switch
    {
        "Personal" => EmailReportRecipientType.Personal,
        null => null,
        _ => throw new ArgumentOutOfRangeException(nameof(reportSettingsType), reportSettingsType, null)
    };

    /// <summary>
    /// FromResponseEnum and ToResponseEnum are inverses of each other for Personal and null.
    /// </summary>
    public static EmailReportRecipientType? FromResponseEnum(EmailReportRecipientTypeModel? reportSettingsType) => reportSettingsType switch
    {
        EmailReportRecipientTypeModel.Personal => EmailReportRecipientType.Personal,
        null => null,
        _ => throw new ArgumentOutOfRangeException(nameof(reportSettingsType), reportSettingsType, null)
    };

    public static EmailReportRecipientTypeModel? ToResponseEnum(EmailReportRecipientType? reportSettingsType) => reportSettingsType switch
    {
        EmailReportRecipientType.Personal => EmailReportRecipientTypeModel.Personal,
        null => null,
        _ => throw new ArgumentOutOfRangeException(nameof(reportSettingsType), reportSettingsType, null)
    };
}
