/*
 * The base for compression settings, adding an optional volume size limit, compression level and
 * progress callback to the shared options; each subclass names its archive format.
 */
using Tortevik.SqlBak3.Common.Archive;

// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

public abstract class CompressionParams : ArchiveOperationParams, ICompressionParams
{
	public long? MaxVolumeSize { get; set; }

	public CompressionLevelEnum? CompressionLevel { get; set; }

	public abstract ArchiveFormatEnum GetArchiveFormat();

	public Func<int, CancellationToken, Task>? CompressionProgress { get; set; }
}
