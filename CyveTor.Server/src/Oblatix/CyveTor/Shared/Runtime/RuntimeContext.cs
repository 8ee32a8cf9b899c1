/*
 * What the server runs in, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Shared.Runtime;

public class RuntimeContext;
