/*
 * The leave service, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public class LeaveService;
