/*
 * The annual leave store, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;

public class AnnualLeaveDatabase;
