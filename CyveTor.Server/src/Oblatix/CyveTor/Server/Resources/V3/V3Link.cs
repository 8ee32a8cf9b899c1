/*
 * A link of a V3 resource: what it is to the resource (rel) and where it points (href).
 */
namespace Oblatix.CyveTor.Server.Resources.V3;

public record V3Link(string Rel, string Href)
{
    public static V3Link Create(string rel, string href) => new(rel, href);
}
