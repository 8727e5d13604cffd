/*
 * Concrete extraction settings, where the existing-file action and the attribute and time restore
 * flags must be set at creation and the percent progress callback is optional.
 */
using Tortevik.SqlBak3.Common.Archive;

// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

public class ExtractionParams : ArchiveOperationParams, IExtractionParams
{
	public required ExtractExistingFileActionEnum ExtractExistingFileAction { get; set; }

	public required bool RestoreAttributes { get; set; }

	public required bool RestoreTimes { get; set; }

	public Func<int, CancellationToken, Task>? ExtractionProgress { get; set; }
}
