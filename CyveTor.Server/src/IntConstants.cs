/*
 * Stands for the numbers that the code hides behind keys. The hidden numbers are not part of this
 * source, so every call throws: nothing here decodes them.
 */
internal static class IntConstants
{
    public static int NextStateKey(int index) =>
        throw new NotSupportedException($"Hidden number constant {index} is not part of this source.");
}
