/*
 * The registry of AI chat runs, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Shared.Ai.Chat;

public class ChatRunRegistry;
