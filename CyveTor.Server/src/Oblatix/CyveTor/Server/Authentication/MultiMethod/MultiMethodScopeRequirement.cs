/*
 * Requires that the request's token holds the given scope.
 */
using Microsoft.AspNetCore.Authorization;

namespace Oblatix.CyveTor.Server.Authentication.MultiMethod;

public sealed record MultiMethodScopeRequirement(string Scope) : IAuthorizationRequirement;
