/*
 * The ConnectWise member that a server user's time is booked to, kept in the user's own settings.
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA.Settings;

public record ConnectWiseUser(string? Identifier);
