/*
 * The store of issued sign-in tokens, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.Authentication;

public class AuthTokenDatabase;
