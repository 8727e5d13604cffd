// Stand-in for the Rebex libraries (paid, not served here): the file sets, listing items and checksums the program calls.
using System.Text.RegularExpressions;

namespace Rebex.IO;

public enum TraversalMode
{
	NonRecursive,
}

public enum TransferProblemType
{
	None,
}

public enum ChecksumAlgorithm
{
	Crc32,
	Md5,
	Sha1,
}

public readonly record struct Checksum(ChecksumAlgorithm Algorithm, string Value);

/// <summary>The items of one folder (the base path, or the current folder when it is empty) whose names match a mask (* and ?).</summary>
public class FileSet(string basePath, char separator)
{
	private readonly List<Regex> _masks = [];

	public string BasePath => basePath;

	public char Separator => separator;

	/// <summary>Kept only: without recursion the only containing folder is the base folder, which is no item of its own listing.</summary>
	public bool ContainingDirectoriesIncluded { get; set; }

	/// <summary>
	/// The traversal mode is ignored, so only the base folder's own items are matched, while Rebex
	/// can also walk subfolders.
	/// </summary>
	public void Include(string mask, TraversalMode mode)
		=> _masks.Add(new Regex("^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$"));

	internal bool IsMatch(string name) => name is not "." and not ".." && _masks.Any(mask => mask.IsMatch(name));
}

/// <summary>An item of a listing; <see cref="Path"/> is its absolute path on the server.</summary>
public class FileSystemItem(string name, string path, long length, bool isDirectory, bool isFile)
{
	public string Name => name;

	public string Path => path;

	public long Length => length;

	public bool IsDirectory => isDirectory;

	public bool IsFile => isFile;
}

public class FileSystemItemCollection : List<FileSystemItem>;

public class ListItemReceivedEventArgs(FileSystemItem item) : EventArgs
{
	public FileSystemItem Item => item;

	internal bool Aborted { get; private set; }

	/// <summary>Ends the listing after this item.</summary>
	public void Abort() => Aborted = true;
}
