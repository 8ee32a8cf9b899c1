/*
 * Stands for the text that the code hides behind numbers. The hidden text is not part of this
 * source, so every call throws: nothing here decodes it.
 */
internal static class StringConstants
{
    public static string afjo(int index) =>
        throw new NotSupportedException($"Hidden string constant {index} is not part of this source.");
}
