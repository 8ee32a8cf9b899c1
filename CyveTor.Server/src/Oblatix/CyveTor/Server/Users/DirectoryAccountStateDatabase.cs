/*
 * The store of directory account states, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.Users;

public class DirectoryAccountStateDatabase;
