/*
 * Decides whether an e-mail report concerns a team or a user.
 */
using Oblatix.CyveTor.Server.Mailing.Settings;

namespace Oblatix.CyveTor.Server.Mailing;

public record EmailReportSubject(int? TeamId, int? UserId)
{
    public static EmailReportSubject Create(EmailReportSettings report, int? personalReportRecipientId)
    {
        // A personal recipient id takes priority, so an id of 7 gives (null, 7); otherwise a
        // TeamId of zero becomes null.
        return new EmailReportSubject(personalReportRecipientId is null && report.TeamId != 0 ? report.TeamId : null, personalReportRecipientId ?? report.UserId);
    }
}
