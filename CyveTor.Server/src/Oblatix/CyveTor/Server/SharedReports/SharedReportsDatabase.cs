/*
 * The shared reports store, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.SharedReports;

public class SharedReportsDatabase;
