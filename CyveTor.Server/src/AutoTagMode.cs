/*
 * How license key bytes are written as text: as hyphenated hex or as base 32.
 */
internal enum AutoTagMode
{
    Hex,
    Base32
}
