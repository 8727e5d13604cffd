// Stand-in for the Rebex libraries (paid, not served here): the key algorithms, hashes and certificate checks the program calls.
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Rebex.Security.Cryptography
{
	public enum SignatureHashAlgorithm
	{
		MD5,
	}

	public static class AsymmetricKeyAlgorithm
	{
		/// <summary>Rebex needs some key algorithms registered; SSH.NET has them built in, so there is nothing to do.</summary>
		public static void Register(Func<string, object> create)
		{
		}
	}

	public sealed class Curve25519
	{
		public static Curve25519 Create(string algorithmName) => new();
	}
}

namespace Rebex.Security.Certificates
{
	public enum ValidationOptions
	{
		None,
	}

	/// <summary>The first three are the <see cref="SslPolicyErrors"/> flags.</summary>
	[Flags]
	public enum ValidationStatus
	{
		None = 0,
		NotAvailable = 1,
		NameMismatch = 2,
		ChainNotValid = 4,
		SignatureNotValid = 8,
	}

	public record ValidationResult(bool Valid, ValidationStatus Status, int NativeErrorCode);

	public class Certificate(X509Certificate2 certificate)
	{
		/// <summary>The SHA-1 hash in hex, as <see cref="X509Certificate2.Thumbprint"/>.</summary>
		public string Thumbprint => certificate.Thumbprint;
	}

	/// <summary>The server's certificate (index 0) and its chain, as the TLS handshake checked them.</summary>
	public class CertificateChain(X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
	{
		public Certificate this[int index] => new(index == 0 ? certificate as X509Certificate2 ?? new X509Certificate2(certificate) : chain.ChainElements[index].Certificate);

		/// <summary>The handshake has already checked the chain against the server's name.</summary>
		public ValidationResult Validate(string serverName, ValidationOptions options)
			=> new(errors == SslPolicyErrors.None, (ValidationStatus)errors, (int)errors);
	}
}
