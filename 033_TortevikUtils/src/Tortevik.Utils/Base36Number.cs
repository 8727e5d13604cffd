using System.Numerics;
using System.Text;

namespace Tortevik.Utils;

/// <summary>
/// Integers written with the digits 0-9 and a-z.
/// </summary>
public static class Base36Number
{
	private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

	public static string ToString<T>(T value) where T : IBinaryInteger<T>
	{
		var radix = T.CreateTruncating(Digits.Length);
		var result = new StringBuilder();
		var isNegative = T.IsNegative(value);
		do
		{
			result.Insert(0, Digits[int.CreateTruncating(T.Abs(value % radix))]);
			value /= radix;
		}
		while (!T.IsZero(value));
		return isNegative ? "-" + result : result.ToString();
	}

	public static bool TryParse<T>(string s, out T value) where T : IBinaryInteger<T>
	{
		value = T.Zero;
		var isNegative = s.StartsWith('-');
		var radix = T.CreateTruncating(Digits.Length);
		foreach (var c in isNegative ? s[1..] : s)
		{
			var digit = Digits.IndexOf(char.ToLowerInvariant(c));
			if (digit < 0) return false;
			value = isNegative ? value * radix - T.CreateTruncating(digit) : value * radix + T.CreateTruncating(digit);
		}
		return s.Length > (isNegative ? 1 : 0);
	}
}
