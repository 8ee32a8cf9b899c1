/*
 * Who an e-mail report is sent to, as the administration UI sends and receives it.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

public enum EmailReportRecipientTypeModel
{
    Personal
}
