/*
 * A large context that holds fixed work times.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class FixedLargeContext
{
    public int Id { get; set; }
}
