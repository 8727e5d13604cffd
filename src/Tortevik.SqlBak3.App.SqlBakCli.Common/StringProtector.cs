/*
 * Encrypt writes nonce, tag and ciphertext into one buffer and returns it as Base64 behind the
 * prefix. TryDecryptAsString reverses that layout and returns false, not an exception, for
 * unprefixed text, bad Base64, too-short data or a failed tag check. Both share one key derived on
 * first use.
 */
using System.Security.Cryptography;
using System.Text;
using Tortevik.Utils.Security;

namespace Tortevik.SqlBak3.App.SqlBakCli.Common;

/// <summary>
/// Encrypts secrets for the settings files with AES-GCM under a key bound to this machine, so that a secret encrypted once
/// decrypts on every later run here. An encrypted value carries a prefix; any other text is taken as plain.
/// </summary>
internal sealed class StringProtector : IStringProtector
{
	private const string Prefix = "enc:";
	private const int NonceSize = 12;
	private const int TagSize = 16;

	private static readonly Lazy<byte[]> Key = new(() =>
	{
		// The first non-empty machine-id file wins, else the host name. A value encrypted on
		// another machine fails its tag check here.
		string machineId = new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" }
			.Where(File.Exists).Select(p => File.ReadAllText(p).Trim()).FirstOrDefault(p => p.Length > 0) ?? Environment.MachineName;
		return SHA256.HashData(Encoding.UTF8.GetBytes($"sqlbak-cli:{machineId}"));
	});

	public static string? Encrypt(string? value)
	{
		if (value is null)
		{
			return null;
		}
		byte[] plain = Encoding.UTF8.GetBytes(value);
		// For example, "abc" gives 12 + 16 + 3 = 31 bytes, which is 44 Base64 characters after the
		// prefix.
		byte[] data = new byte[NonceSize + TagSize + plain.Length];
		var nonce = data.AsSpan(0, NonceSize);
		RandomNumberGenerator.Fill(nonce);
		using var aes = new AesGcm(Key.Value, TagSize);
		aes.Encrypt(nonce, plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
		return Prefix + Convert.ToBase64String(data);
	}

	public static bool TryDecryptAsString(string? value, out string? decrypted)
	{
		decrypted = null;
		if (value is null || !value.StartsWith(Prefix, StringComparison.Ordinal))
		{
			return false;
		}
		try
		{
			byte[] data = Convert.FromBase64String(value[Prefix.Length..]);
			// Data under 28 bytes makes this length negative, and the allocation throws
			// OverflowException, which is caught below.
			byte[] plain = new byte[data.Length - NonceSize - TagSize];
			using var aes = new AesGcm(Key.Value, TagSize);
			aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
			decrypted = Encoding.UTF8.GetString(plain);
			return true;
		}
		catch (Exception e) when (e is FormatException or CryptographicException or OverflowException)
		{
			return false;
		}
	}

	string IStringProtector.Encrypt(string value) => Encrypt(value)!;

	bool IStringProtector.TryDecrypt(string encrypted, out string decrypted)
	{
		bool result = TryDecryptAsString(encrypted, out var text);
		// On false the out value is null, so callers must check the result first.
		decrypted = text!;
		return result;
	}
}
