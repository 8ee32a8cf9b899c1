/*
 * Maps each character of a license key string to its position in a fixed 32-symbol alphabet,
 * ignoring case, giving one byte per character rather than packed bits; null input returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class Base32Decoder
{
	/// <summary>
	/// Each symbol's value is its index in the string, so 'A' is 0, 'B' is 1 and '9' is 31.
	/// </summary>
	static readonly Dictionary<char, byte> Base32CharacterSet =
		"ABCDEFGHJKLMNPQRSTUVWXYZ23456789".Select((c, i) => new { Char = c, Value = (byte)i })
										 .ToDictionary(x => x.Char, x => x.Value);

	public static byte[] Decode(string incoming)
	{
		if (incoming == null)
		{
			return null;
		}
		byte[] target = new byte[incoming.Length];
		for (int i = 0; i < target.Length; i++)
		{
			target[i] = GetValue(incoming[i]);
		}
		return target;
	}

	private static byte GetValue(char szIn)
	{
		byte bOut;
		// Input is upper-cased before lookup, so 'b' also yields 1, and any character outside the
		// alphabet throws.
		if (!Base32CharacterSet.TryGetValue(char.ToUpper(szIn), out bOut))
		{
			throw new ArgumentException(("Base 32 string contains illegal character '" + szIn), "incoming");
		}
		return bOut;
	}
}
