using System.Runtime.Versioning;

namespace Tortevik.SqlBak3.App.Utils.Shell.Ext;

public static class DirectoryInfoExt
{
	/// <summary>
	/// Whether the file system that holds the folder (or the given path) keeps access control lists.
	/// </summary>
	[SupportedOSPlatform("windows")]
	public static bool IsACLSupported(this DirectoryInfo directory, string? path) =>
		new DriveInfo(Path.GetPathRoot(path ?? directory.FullName)!).DriveFormat is "NTFS" or "ReFS";
}
