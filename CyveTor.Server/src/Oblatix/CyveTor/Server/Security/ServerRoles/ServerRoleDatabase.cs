/*
 * The server roles store, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.Security.ServerRoles;

public class ServerRoleDatabase;
