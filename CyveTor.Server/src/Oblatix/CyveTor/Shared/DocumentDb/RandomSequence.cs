/*
 * A document timestamp: a write count and a random part, written as "<count>-<random>". Each write
 * stores Next() of the timestamp the writer read, so two writes that start from the same
 * timestamp still store different ones, and a stale timestamp can be told from the current one.
 * Parse of null or empty text gives the start value (count 0).
 */
using System.Globalization;

namespace Oblatix.CyveTor.Shared.DocumentDb;

public record RandomSequence(long Count, string Random)
{
    public static RandomSequence Parse(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return new RandomSequence(0, "");
        }

        var parts = text.Split('-', 2);
        return new RandomSequence(long.Parse(parts[0], CultureInfo.InvariantCulture), parts.Length > 1 ? parts[1] : "");
    }

    public RandomSequence Next() => new(Count + 1, Guid.NewGuid().ToString("N")[..12]);

    public string Format() => $"{Count.ToString(CultureInfo.InvariantCulture)}-{Random}";
}
