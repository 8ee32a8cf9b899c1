/*
 * The home resource of the V3 interface: the links a client starts from.
 */
namespace Oblatix.CyveTor.Server.Resources.V3;

public class V3HomeResource
{
    public IReadOnlyList<V3Link> Links { get; init; } = [];
}
