/*
 * Loads a pair of RSA keys, one for signing and one for encryption, from an encrypted JSON web key
 * set in the global settings, or creates and stores a new pair when the value is absent or can't
 * be read. EnsureKeysAsync must finish before Keys is read. It is the only writer of the cached
 * keys and guards the work with an async lock. LoadKeys, FindKey and ToRsaKey turn the stored text
 * back into keys. CreateKey, SaveAsync and ToJwk turn new keys into stored text.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Oblatix.CyveTor.Server.Authentication.MultiMethod;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using OpenIddict.Abstractions;
using Oblatix.CyveTor.Shared.AsyncHelpers;

/// <summary>
///     Holds the RSA signing and encryption keys for the multi-method tokens. The keys are loaded from the global
///     settings, where they are stored as an encrypted JSON web key set; when they are missing or can't be read,
///     new keys are created and stored.
/// </summary>
public class MultiMethodCredentialProvider
{
    internal const string AuthorizationServerKeysSettingName = "keys.authorizationServer";

    private readonly AsyncLock @lock = new();
    private readonly GlobalAppSettings globalAppSettings;
    private readonly ILogger<MultiMethodCredentialProvider> logger;
    /// <summary>
    /// Stays null until EnsureKeysAsync succeeds, and is never cleared after that.
    /// </summary>
    private MultiMethodCredentialKeys? keys;

    public MultiMethodCredentialProvider(
        GlobalAppSettings globalAppSettings,
        ILogger<MultiMethodCredentialProvider> logger)
    {
        this.globalAppSettings = globalAppSettings;
        this.logger = logger;
    }

    public MultiMethodCredentialKeys Keys
    {
        get
        {
            // The field is read once into a local so the null check and the return act on the same
            // value.
            var current = keys;
            if (current == null) throw new InvalidOperationException(StringConstants.afjo(17175));

            return current;
        }
    }

    /// <summary>
    ///     Loads the keys from the global settings, or creates and stores them when they are missing or unreadable.
    /// </summary>
    public async Task EnsureKeysAsync(CancellationToken cancellationToken)
    {
        // This unlocked check is the fast path once keys are set. The check inside the lock is
        // still needed, because another caller may have filled the keys while this one was
        // waiting.
        if (keys != null) return;

        using (await @lock.LockAsync(cancellationToken).ConfigureAwait(false))
        {
            if (keys != null) return;

            var storedKeys = globalAppSettings.GetSnapshot(null, false).Get<string>(StringConstants.afjo(18354));
            if (storedKeys != null)
            {
                try
                {
                    keys = LoadKeys(storedKeys);
                    return;
                }
                catch (Exception ex)
                {
                    // A value that fails to decrypt, parse or yield both keys is only logged.
                    // Control then falls through, and new keys replace the stored value.
                    logger.LogError(ex, StringConstants.afjo(18347));
                }
            }

            var createdKeys = CreateKeys();
            await SaveAsync(createdKeys, cancellationToken).ConfigureAwait(false);
            // The field is set only after SaveAsync returns. If saving throws, keys stays null and
            // the next call tries again.
            keys = createdKeys;
        }
    }

    private static MultiMethodCredentialKeys CreateKeys()
    {
        return new MultiMethodCredentialKeys(CreateKey(), CreateKey());
    }

    private static RsaSecurityKey CreateKey()
    {
        var rsa = RSA.Create(2048);
        var key = new RsaSecurityKey(rsa);
        // The key id is the base64url SHA-256 hash of the public key, so it is always 43
        // characters long, 32 bytes with no padding. The same key pair always gets the same id.
        key.KeyId = Base64UrlEncoder.Encode(SHA256.HashData(rsa.ExportRSAPublicKey()));

        return key;
    }

    private static MultiMethodCredentialKeys LoadKeys(string storedKeys)
    {
        // Deserialize returns null for a JSON null, and MustNotBeNull turns that result into an
        // error instead of a null key set. Any exception here is caught by EnsureKeysAsync.
        var keySet = JsonSerializer.Deserialize<JsonWebKeySet>(TripleDesCipher.DecryptText(storedKeys),
                OpenIddictSerializer.Default.JsonWebKeySet)
            .MustNotBeNull(StringConstants.afjo(17144));

        return new MultiMethodCredentialKeys(
            ToRsaKey(FindKey(keySet, StringConstants.afjo(17001))),
            ToRsaKey(FindKey(keySet, StringConstants.afjo(17604))));
    }

    private static JsonWebKey FindKey(JsonWebKeySet keySet, string use)
    {
        // The first key whose Use matches exactly is chosen, so a later duplicate is ignored.
        var key = keySet.Keys.FirstOrDefault(k => k.Use == use);
        if (key == null) throw new InvalidOperationException(StringConstants.afjo(17490) + use + StringConstants.afjo(17486));

        return key;
    }

    private static RsaSecurityKey ToRsaKey(JsonWebKey jwk)
    {
        var rsa = RSA.Create();
        // All of the private RSA parameters are imported, not just the modulus and exponent, so
        // the loaded key can do private-key work.
        rsa.ImportParameters(new RSAParameters
        {
            Modulus = Base64UrlEncoder.DecodeBytes(jwk.N),
            Exponent = Base64UrlEncoder.DecodeBytes(jwk.E),
            D = Base64UrlEncoder.DecodeBytes(jwk.D),
            P = Base64UrlEncoder.DecodeBytes(jwk.P),
            Q = Base64UrlEncoder.DecodeBytes(jwk.Q),
            DP = Base64UrlEncoder.DecodeBytes(jwk.DP),
            DQ = Base64UrlEncoder.DecodeBytes(jwk.DQ),
            InverseQ = Base64UrlEncoder.DecodeBytes(jwk.QI)
        });

        var key = new RsaSecurityKey(rsa);
        // The stored kid is reused as is, not hashed again, so key ids stay stable across
        // restarts.
        key.KeyId = jwk.Kid;
        return key;
    }

    private async Task SaveAsync(MultiMethodCredentialKeys credentialKeys, CancellationToken cancellationToken)
    {
        // Each key is labeled by its Use, so FindKey can find it on load whatever its place in the
        // set.
        var keySet = new JsonWebKeySet
        {
            Keys =
            {
                ToJwk(credentialKeys.EncryptionKey, JsonWebKeyUseNames.Enc),
                ToJwk(credentialKeys.SigningKey, JsonWebKeyUseNames.Sig)
            }
        };
        var json = TripleDesCipher.EncryptText(JsonSerializer.Serialize(keySet, OpenIddictSerializer.Default.JsonWebKeySet));

        using var updater = await globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        updater.Update(StringConstants.afjo(18051), json!, UpdateOptions.AlwaysStore);
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    private static JsonWebKey ToJwk(RsaSecurityKey key, string use)
    {
        var jwk = JsonWebKeyConverter.ConvertFromRSASecurityKey(key);
        jwk.Use = use;
        return jwk;
    }
}
