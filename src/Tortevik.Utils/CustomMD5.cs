using System.Security.Cryptography;

namespace Tortevik.Utils;

public static class CustomMD5
{
	/// <summary>
	/// Returns a new instance on each call; the caller disposes it.
	/// </summary>
	public static HashAlgorithm Create() => MD5.Create();
}
