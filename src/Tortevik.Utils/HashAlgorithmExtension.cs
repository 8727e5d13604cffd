/*
 * Hashes a whole seekable stream from its start, whatever its current position, and then puts the
 * position back so callers continue where they were.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace Tortevik.Utils
{
	public static class HashAlgorithmExtension
	{
		public static byte[] ComputeStreamHash(this HashAlgorithm hashAlgorithm, Stream inputStream)
		{
			byte[] result;
			var position = inputStream.Position;
			inputStream.Position = 0;
			try
			{
				result = hashAlgorithm.ComputeHash(inputStream);
			}
			finally
			{
				// Runs in finally so the position is restored even when hashing throws or is
				// cancelled.
				inputStream.Position = position;
			}
			return result;
		}
		public static async Task<byte[]> ComputeStreamHashAsync(this HashAlgorithm hashAlgorithm, Stream inputStream, CancellationToken cancellationToken = default)
		{
			byte[] result;
			var position = inputStream.Position;
			inputStream.Position = 0;
			try
			{
				result = await hashAlgorithm.ComputeHashAsync(inputStream, cancellationToken)
					.ConfigureAwait(false);
			}
			finally
			{
				inputStream.Position = position;
			}
			return result;
		}
	}
}
