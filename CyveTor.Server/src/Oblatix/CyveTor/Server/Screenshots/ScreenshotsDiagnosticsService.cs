/*
 * The screenshots diagnostics, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.Screenshots;

public class ScreenshotsDiagnosticsService;
