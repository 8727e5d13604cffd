/*
 * An immutable record of one archive entry's metadata; name, attributes, size and the encryption
 * flag must be set, while compressed size and the timestamps may stay null.
 */
using System.IO;
using Tortevik.SqlBak3.Common.Archive;

// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

public class ArchiveEntry : IArchiveEntry
{
	public required string Name { get; init; }

	public required FileAttributes Attributes { get; init; }

	public required long Size { get; init; }

	public long? CompressedSize { get; init; }

	public DateTime? ModifiedAt { get; init; }

	public DateTime? CreatedAt { get; init; }

	public DateTime? AccessedAt { get; init; }

	public required bool IsEncrypted { get; init; }
}
