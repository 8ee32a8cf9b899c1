/*
 * The notifications service, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.Notifications;

public class NotificationService;
