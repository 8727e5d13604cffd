/*
 * Exercises FolderObjectsHandler, the local-folder storage, through IStorageObjectsHandler on
 * temporary directories. CreateHandler wraps a path in the minimal Settings record with a null
 * logger. Each test uploads, lists, downloads, checks or deletes objects and then inspects the
 * real files on disk. The cases are the full file lifecycle, size and checksum integrity checks, a
 * root that does not exist, and a path that leaves the root.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.SqlBak3.App.Storage.Folder;
using Tortevik.SqlBak3.Common.Storage;

namespace SqlBakCli.Tests;

public class FolderStorageTests
{
	/// <summary>
	/// Only the path is needed; the user name and password default to null.
	/// </summary>
	private sealed record Settings(string Path, string? UserName = null, string? Password = null) : FolderObjectsHandler.IStorageSettings;

	private static IStorageObjectsHandler CreateHandler(string path) => new FolderObjectsHandler(new Settings(path), NullLogger<FolderObjectsHandler>.Instance);

	[Fact]
	public async Task UploadsListsDownloadsAndDeletesFiles()
	{
		var root = Directory.CreateTempSubdirectory("sqlbak-folder-").FullName;
		using var handler = CreateHandler(root);
		var directory = await handler.CreateDirectoryAsync("backups");
		var data = new byte[100_000];
		Random.Shared.NextBytes(data);
		// Holds the last done value the progress callback saw. After both uploads it must equal
		// the full length, 100000.
		long? reported = null;

		foreach (var name in new[] { "db_1.zip", "db_2.zip" })
		{
			await handler.UploadFileAsync(new MemoryStream(data), directory.ObjectId, name, (done, total, ct) => { reported = done; return Task.CompletedTask; });
		}
		// Uploaded without a callback. Its name does not match the db_*.* mask, so the filtered
		// listing must leave it out.
		var other = await handler.UploadFileAsync(new MemoryStream([1]), directory.ObjectId, "other.zip");

		Assert.Equal(data.Length, reported);
		Assert.Equal(data, File.ReadAllBytes(Path.Combine(root, "backups", "db_2.zip")));
		var names = await handler.EnumerateObjectsAsync("backups", "db_*.*", StorageObjectTypeEnum.File).Select(p => p.Name).OrderBy(p => p).ToArrayAsync();
		Assert.Equal(["db_1.zip", "db_2.zip"], names);

		var target = new MemoryStream();
		// Downloads by a relative path string, not an object id. The returned file info is then
		// reused for the integrity check and the delete.
		var file = await handler.DownloadFileAsync(target, "backups/db_1.zip");
		Assert.Equal(data, target.ToArray());
		// When no check type is passed, the result reports only a size check.
		Assert.Equal(FileIntegrityCheckTypeEnum.Size, await handler.CheckFileIntegrityAsync(target, file));

		await handler.DeleteFileAsync(file.ObjectId);
		Assert.Equal(["db_2.zip", "other.zip"], await handler.EnumerateObjectsAsync("backups").Select(p => p.Name).OrderBy(p => p).ToArrayAsync());
		// Deleting the same id a second time must throw, so a missing file is not silently
		// ignored.
		await Assert.ThrowsAsync<StorageFileNotFoundException>(() => handler.DeleteFileAsync(file.ObjectId));
		Directory.Delete(root, true);
	}

	[Fact]
	public async Task IntegrityCheckFindsChangedFiles()
	{
		using var handler = CreateHandler(Directory.CreateTempSubdirectory("sqlbak-folder-").FullName);
		var local = new MemoryStream([1, 2, 3]);
		var file = await handler.UploadFileAsync(local, StorageObjectId.RootDirectory, "a.bak");

		// The same stream that was uploaded is compared, so requesting All passes both the size
		// and the checksum comparison.
		Assert.Equal(FileIntegrityCheckTypeEnum.All, await handler.CheckFileIntegrityAsync(local, file, FileIntegrityCheckTypeEnum.All));
		// Same length with a changed last byte fails only the checksum. The shorter stream on the
		// next line fails the default size check.
		await Assert.ThrowsAsync<StorageObjectChecksumException>(() => handler.CheckFileIntegrityAsync(new MemoryStream([1, 2, 4]), file, FileIntegrityCheckTypeEnum.Checksum));
		await Assert.ThrowsAsync<StorageObjectSizeException>(() => handler.CheckFileIntegrityAsync(new MemoryStream([1, 2]), file));
	}

	[Fact]
	public async Task MissingRootAndPathsOutsideTheRootFail()
	{
		var root = Path.Combine(Path.GetTempPath(), "sqlbak-missing-" + Guid.NewGuid());
		using var handler = CreateHandler(root);

		// Upload must not create a missing root: the error names the root, and the directory still
		// does not exist afterwards.
		var error = await Assert.ThrowsAsync<StorageDirectoryNotFoundException>(() => handler.UploadFileAsync(new MemoryStream([1]), StorageObjectId.RootDirectory, "a.bak"));
		Assert.Contains(root, error.Message);
		Assert.False(Directory.Exists(root));
		// An id with .. that would climb out of the root is refused as an invalid path.
		await Assert.ThrowsAsync<StorageInvalidPathException>(() => handler.GetObjectInfoAsync(new StorageObjectId("../x")));
	}
}
