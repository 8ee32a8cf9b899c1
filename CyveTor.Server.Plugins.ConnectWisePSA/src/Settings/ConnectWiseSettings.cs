/*
 * The plug-in's settings, kept as one JSON value in the tenant's (else the server-wide) settings:
 * whether the sync runs, where the ConnectWise server is (the SDK's base path) and the API keys
 * it is called with (the private key encrypted with the server's key), and the minutes between
 * two scheduled runs.
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA.Settings;

public record ConnectWiseSettings(
    bool SyncToConnectWise,
    string? ServerUrl,
    string? CompanyId,
    string? PublicKey,
    string? EncryptedPrivateKey,
    int? SyncIntervalMinutes);
