// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

/// <summary>
/// Pairs one archive entry with the file path it is extracted to.
/// </summary>
public sealed class EntryExtractionParams
{
	public required IArchiveEntry ArchiveEntry { get; init; }
	public required string OutputFilePath { get; init; }
}
