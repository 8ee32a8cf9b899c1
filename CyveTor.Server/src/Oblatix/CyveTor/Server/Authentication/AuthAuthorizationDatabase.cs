/*
 * The store of sign-in authorizations, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.Authentication;

public class AuthAuthorizationDatabase;
