/*
 * Writes any object as Newtonsoft JSON, for logs and diagnostics.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.Helpers;

public static class JsonSerializationExtensions
{
    public static string ToJson(this object? value, Formatting formatting = Formatting.Indented)
        => JsonConvert.SerializeObject(value, formatting);
}
