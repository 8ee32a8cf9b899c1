/*
 * The RSA keys of the multi-method tokens: one signs them, one encrypts them.
 */
using Microsoft.IdentityModel.Tokens;

namespace Oblatix.CyveTor.Server.Authentication.MultiMethod;

public sealed record MultiMethodCredentialKeys(RsaSecurityKey SigningKey, RsaSecurityKey EncryptionKey);
