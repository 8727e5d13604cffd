using System.Numerics;

namespace Tortevik.Utils;

/// <summary>
/// Integers written with the digits 0-9 and a-z (lower case), with a leading "-" when negative.
/// </summary>
public static class Base36Number
{
	private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

	public static string ToString<T>(T value) where T : IBinaryInteger<T>
	{
		var negative = T.IsNegative(value);
		var radix = T.CreateTruncating(36);
		var result = new System.Text.StringBuilder();
		do
		{
			(value, var digit) = T.DivRem(value, radix);
			// The remainder has the sign of the value, so its magnitude is the digit; dividing the
			// value itself instead of negating it first lets MinValue print.
			result.Insert(0, Digits[Math.Abs(int.CreateTruncating(digit))]);
		}
		while (value != T.Zero);
		return negative ? "-" + result : result.ToString();
	}

	public static bool TryParse<T>(string s, out T result) where T : IBinaryInteger<T>
	{
		result = T.Zero;
		var negative = s.StartsWith('-');
		var digits = negative || s.StartsWith('+') ? s[1..] : s;
		if (digits.Length == 0)
		{
			return false;
		}
		var radix = T.CreateTruncating(36);
		try
		{
			foreach (var c in digits)
			{
				var digit = Digits.IndexOf(char.ToLowerInvariant(c));
				if (digit < 0)
				{
					result = T.Zero;
					return false;
				}
				var v = T.CreateTruncating(digit);
				// Negative input is built by subtraction so MinValue parses; overflow ends in
				// false with a zero result.
				result = negative ? checked(result * radix - v) : checked(result * radix + v);
			}
		}
		catch (OverflowException)
		{
			result = T.Zero;
			return false;
		}
		return true;
	}
}
