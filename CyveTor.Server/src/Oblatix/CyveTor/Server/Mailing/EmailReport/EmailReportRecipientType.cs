/*
 * Who an e-mail report is sent to, as stored with the report's settings.
 */
namespace Oblatix.CyveTor.Server.Mailing.EmailReport;

public enum EmailReportRecipientType
{
    Personal
}
