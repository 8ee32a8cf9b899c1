/*
 * A span of values from Start to End, both ends included by the code that reads it.
 */
namespace Oblatix.CyveTor.Shared.Intervals;

public record Interval<T>(T Start, T End);
