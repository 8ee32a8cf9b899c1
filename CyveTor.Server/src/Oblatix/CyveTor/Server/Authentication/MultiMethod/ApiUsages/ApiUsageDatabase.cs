/*
 * The API usage store, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.Authentication.MultiMethod.ApiUsages;

public class ApiUsageDatabase;
