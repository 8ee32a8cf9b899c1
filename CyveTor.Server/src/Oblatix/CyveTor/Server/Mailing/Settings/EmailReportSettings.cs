/*
 * One e-mail report's settings: the team it reports on (zero for none) or the user it belongs to.
 */
namespace Oblatix.CyveTor.Server.Mailing.Settings;

public class EmailReportSettings
{
    public int TeamId { get; set; }
    public int? UserId { get; set; }
}
