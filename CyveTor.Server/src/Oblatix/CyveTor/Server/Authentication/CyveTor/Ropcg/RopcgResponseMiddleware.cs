/*
 * Runs the rest of the pipeline first, then replaces an unstarted 401 Bearer response with a V3
 * home resource. That resource has a single link, "cyvetor/token", pointing at the token URI. It
 * is written with MVC's Newtonsoft JSON formatter, using a content type taken from the request's
 * Accept or Content-Type header.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Authentication.CyveTor.Ropcg;

public class RopcgResponseMiddleware
{
  private readonly RequestDelegate _next;

  public RopcgResponseMiddleware(RequestDelegate next)
  {
    _next = next;
  }

  public async Task Invoke(
    HttpContext context,
    IUris uris,
    IOptions<MvcOptions> options,
    IHttpResponseStreamWriterFactory writerFactory)
  {
    await _next(context);

    // The header must equal exactly "Bearer", and the body is written only if the response has not
    // started.
    if (context.Response.Headers[HeaderNames.WWWAuthenticate] == "Bearer" && context.Response is { StatusCode: 401, HasStarted: false })
    {
      var resource = new V3HomeResource
      {
        Links =
        [
          V3Link.Create("cyvetor/token", uris.Token()),
        ],
      };

      // First throws if no Newtonsoft JSON formatter is registered in the MVC options.
      var jsonOutputFormatter = options.Value.OutputFormatters.OfType<NewtonsoftJsonOutputFormatter>().First();
      var writeContext = new OutputFormatterWriteContext(context.Response.HttpContext, writerFactory.CreateWriter, typeof(V3HomeResource), resource);
      // Only the first Accept value is used; Content-Type is the fallback, and an empty string
      // matches nothing.
      string mediaTypes = context.Request.Headers[HeaderNames.Accept].FirstOrDefault()
        ?? context.Request.Headers[HeaderNames.ContentType].FirstOrDefault() ?? "";
      // For "text/html, application/json", the parts are trimmed and compared case-insensitively,
      // so a supported "application/json" is chosen; with no match the content type stays unset.
      string? selectedMediaTypes = jsonOutputFormatter.SupportedMediaTypes.FirstOrDefault(smt => mediaTypes.Split(',').Select(a => a.Trim()).Any(c => c.Equals(smt, StringComparison.OrdinalIgnoreCase)));
      if (selectedMediaTypes != null)
      {
        writeContext.ContentType = selectedMediaTypes;
      }

      await jsonOutputFormatter.WriteAsync(writeContext);
    }
  }
}
