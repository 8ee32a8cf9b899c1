/*
 * The log of AI tagging runs, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.Ai.Tagging.Logging;

public class AiTagRunLogDatabase;
