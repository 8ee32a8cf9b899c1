/*
 * The API tokens store, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.Authentication.MultiMethod.ApiTokens;

public class ApiTokenDatabase;
