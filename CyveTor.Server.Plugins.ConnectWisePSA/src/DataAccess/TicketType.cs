/*
 * The three ConnectWise item kinds DataProvider reads: service, project, charge code.
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;

public enum TicketType
{
  ServiceTicket,
  ProjectTicket,
  ChargeCode
}
