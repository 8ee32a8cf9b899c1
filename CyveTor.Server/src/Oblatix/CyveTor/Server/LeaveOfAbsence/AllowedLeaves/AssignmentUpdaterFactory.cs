/*
 * Makes updaters of leave assignments; a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;

public class AssignmentUpdaterFactory;
