/*
 * Reads the client environment of a request from its User-Agent header.
 */
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.ClientEnvironmentHandling;

public static class ClientEnvironmentExtensions
{
    public static ClientEnvironment GetClientEnvironment(this HttpContext context)
    {
        // The message serves only to parse the header; if TryParseAdd rejects it, the list stays
        // empty and the result has no name and no comments.
        using var request = new HttpRequestMessage();
        request.Headers.UserAgent.TryParseAdd(context.Request.Headers.UserAgent.ToString());
        var values = request.Headers.UserAgent;
        // For "CyveTor/5.1 (MultiMethod)" the name is "CyveTor" and the comments are
        // ["MultiMethod"], brackets trimmed.
        return new ClientEnvironment(
            values.FirstOrDefault(v => v.Product != null)?.Product!.Name,
            values.Where(v => v.Comment != null).Select(v => v.Comment!.Trim('(', ')')).ToArray());
    }
}
