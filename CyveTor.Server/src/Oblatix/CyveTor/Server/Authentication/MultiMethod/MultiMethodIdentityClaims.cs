/*
 * Pairs a method type with an external key, compared by value.
 */
using OpenIddict.Abstractions;

namespace Oblatix.CyveTor.Server.Authentication.MultiMethod;

public sealed record MultiMethodIdentityClaims(string MethodType, string ExternalKey);
