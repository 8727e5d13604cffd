// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

/// <summary>
/// Base settings for listing, extraction and compression: an optional working folder and password.
/// </summary>
public class ArchiveOperationParams : IArchiveOperationParams
{
	public string? WorkingFolder { get; set; }

	public string? Password { get; set; }
}
