namespace Tortevik.Utils;

/// <summary>
/// Base 32 with the extended hex alphabet of RFC 4648 (lower case).
/// </summary>
public static class Base32Encoding
{
	public const char Base32PadChar = '=';

	private const string Alphabet = "0123456789abcdefghijklmnopqrstuv";

	public static string ToBase32String(byte[] bytes)
	{
		// Every 5 bytes become 8 characters, the last group padded: 6 bytes give 16 characters.
		var result = new System.Text.StringBuilder((bytes.Length + 4) / 5 * 8);
		for (int i = 0; i < bytes.Length; i += 5)
		{
			int count = Math.Min(5, bytes.Length - i);
			ulong buffer = 0;
			for (int j = 0; j < 5; j++)
			{
				buffer = (buffer << 8) | (j < count ? bytes[i + j] : 0u);
			}
			// Significant characters in the group, rounded up: 1, 2, 3, 4, 5 bytes give 2, 4, 5,
			// 7, 8.
			int chars = (count * 8 + 4) / 5;
			for (int j = 0; j < 8; j++)
			{
				result.Append(j < chars ? Alphabet[(int)((buffer >> (35 - j * 5)) & 31)] : Base32PadChar);
			}
		}
		return result.ToString();
	}

	public static byte[] FromBase32String(string s)
	{
		if (s.Length % 8 != 0)
		{
			throw new FormatException("The length of a base 32 string must be a multiple of 8.");
		}
		var result = new List<byte>(s.Length / 8 * 5);
		for (int i = 0; i < s.Length; i += 8)
		{
			ulong buffer = 0;
			int chars = 0;
			for (int j = 0; j < 8; j++)
			{
				char c = char.ToLowerInvariant(s[i + j]);
				int v = c == Base32PadChar ? 0 : Alphabet.IndexOf(c);
				if (v < 0)
				{
					throw new FormatException($"Invalid base 32 character \"{s[i + j]}\".");
				}
				if (c != Base32PadChar)
				{
					chars = j + 1;
				}
				buffer = (buffer << 5) | (uint)v;
			}
			// Whole bytes covered by the significant characters: 2 characters give 1 byte, 7 give
			// 4.
			int count = chars * 5 / 8;
			for (int j = 0; j < count; j++)
			{
				result.Add((byte)(buffer >> (32 - j * 8)));
			}
		}
		return [.. result];
	}
}
