// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

/// <summary>
/// Read-only view with no setters for the path or the entries.
/// </summary>
public interface IArchiveInfo
{
	string ArchiveFilePath { get; }

	IArchiveEntry Entries { get; }
}
