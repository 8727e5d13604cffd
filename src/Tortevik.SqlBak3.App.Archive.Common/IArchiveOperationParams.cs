// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

/// <summary>
/// Common base for extraction and compression settings; both values are nullable.
/// </summary>
public interface IArchiveOperationParams
{
	string? WorkingFolder { get; set; }

	string? Password { get; set; }
}
