/*
 * The span that a mailed report covers.
 */
namespace Oblatix.CyveTor.Server.Mailing;

public enum MailingDateRangeType
{
    Day,
    Week,
    Month,
    Year,
    Custom
}
