/*
 * A read-only view of an archive entry's metadata; handlers use Size for progress and reload
 * matching, and IsFile to keep directories and devices out of extraction.
 */
using System.IO;

// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

public interface IArchiveEntry
{
	string Name { get; }

	FileAttributes Attributes { get; }

	bool IsFile => !Attributes.HasFlag(FileAttributes.Directory) && !Attributes.HasFlag(FileAttributes.Device);

	long Size { get; }

	long? CompressedSize { get; }

	DateTime? ModifiedAt { get; }

	DateTime? CreatedAt { get; }

	DateTime? AccessedAt { get; }

	bool IsEncrypted { get; }
}
