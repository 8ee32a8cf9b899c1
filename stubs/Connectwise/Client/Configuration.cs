/*
 * Stand-in for the ConnectWise Manage SDK's connection settings: the base path and the API key
 * user name and password. The in-memory server keeps one data set per base path, so two
 * configurations with the same base path see the same data; it does not check the keys.
 */
namespace Connectwise.Client;

public class Configuration
{
    public string BasePath { get; set; } = "";
    public string Username { get; set; }
    public string Password { get; set; }
}
