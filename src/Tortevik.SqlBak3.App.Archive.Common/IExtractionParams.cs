/*
 * Settings for extraction: what to do with existing output files, whether to restore attributes
 * and timestamps, and an optional percent progress callback.
 */
using Tortevik.SqlBak3.Common.Archive;

// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

public interface IExtractionParams : IArchiveOperationParams
{
	ExtractExistingFileActionEnum ExtractExistingFileAction { get; set; }

	bool RestoreAttributes { get; set; }

	bool RestoreTimes { get; set; }

	Func<int, CancellationToken, Task>? ExtractionProgress { get; set; }
}
