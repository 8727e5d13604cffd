/*
 * Computes a reflection-based hash over a value's public instance properties and renders byte
 * arrays as hex. Non-string collection properties are hashed element by element. The nested SHA256
 * helper hashes a string's UTF-8 bytes and returns the digest as lowercase hex.
 */
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Tortevik.Utils.Hash;

public static class HashCodeUtils
{
	public static int ComputeHashCode<T>(T value)
	{
		int hashCode = 0;
		foreach (var propertyInfo in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
		{
			var data = propertyInfo.GetValue(value);
			// Strings are IEnumerable of chars, but they are excluded here so a string is hashed
			// as one value rather than character by character.
			if (propertyInfo.PropertyType != typeof(string) && data is IEnumerable enumerable)
			{
				foreach (var piece in enumerable)
				{
					hashCode = HashCode.Combine(hashCode, piece);
				}
			}
			else
			{
				hashCode = HashCode.Combine(hashCode, data);
			}
		}
		return hashCode;
	}

	public static string ToHexString(byte[] bytes, bool inUpperCase = false) =>
		inUpperCase ?
		string.Join(string.Empty, bytes.Select(p => p.ToString("X2"))) :
		string.Join(string.Empty, bytes.Select(p => p.ToString("x2")));

	public static class SHA256
	{
		[return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull("value")]
		public static string? GetHashHexString(string? value) => value is null ?
			null :
			ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(value)));
	}
}
