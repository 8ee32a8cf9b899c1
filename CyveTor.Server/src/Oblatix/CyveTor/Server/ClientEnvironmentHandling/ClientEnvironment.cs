/*
 * The client program that sent a request, as its User-Agent names it: the first product's name,
 * and the comments that follow the products (e.g. "CyveTor/5.1 (MultiMethod)").
 */
namespace Oblatix.CyveTor.Server.ClientEnvironmentHandling;

public record ClientEnvironment(string? ClientName, IReadOnlyList<string> Comments);
