/*
 * Settings for creating archives: an optional volume size limit, compression level and progress
 * callback, plus the target format, on top of working folder and password.
 */
using Tortevik.SqlBak3.Common.Archive;

// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

public interface ICompressionParams : IArchiveOperationParams
{
	long? MaxVolumeSize { get; set; }

	CompressionLevelEnum? CompressionLevel { get; set; }

	Func<int, CancellationToken, Task>? CompressionProgress { get; set; }

	ArchiveFormatEnum GetArchiveFormat();
}
