/*
 * Runs the Backblaze B2 storage handler end to end against a local B2 API, one handler per test
 * built from a private settings record. One test uploads, lists, downloads, checks integrity of
 * and deletes files. The other shows that a refused key surfaces as a connection error.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Tortevik.SqlBak3.App.Storage.BackblazeB2;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.SqlBak3.Common.Storage;

namespace SqlBakCli.Tests;

/// <summary>
/// The B2 storage against the B2 stand-in that tests/services starts (its part sizes make files over 10 KB large files).
/// </summary>
public class BackblazeB2StorageTests
{
	private sealed record Settings(string AccessKey, string Path, string AccessKeyId = "test-key-id", string BucketName = "sqlbak-test",
		int UploadThreadsCount = 3, int DownloadThreadsCount = 2, bool ValidateFileChecksum = true) : BackblazeB2ObjectsHandler.IStorageSettings;

	/// <summary>
	/// Set once in the static constructor, so it is in place before any test of this class builds a
	/// handler.
	/// </summary>
	static BackblazeB2StorageTests() => Environment.SetEnvironmentVariable("SQLBAK_CLI_B2_API_URL", "http://127.0.0.1:8094");

	private static IStorageObjectsHandler CreateHandler(string key, string path) =>
		new BackblazeB2ObjectsHandler(new Settings(key, path), NullLogger<BackblazeB2ObjectsHandler>.Instance, new HttpClient());

	[Fact]
	public async Task UploadsListsDownloadsAndDeletesFiles()
	{
		// A new random root for each run keeps files of earlier runs out of the listings checked
		// below.
		using var handler = CreateHandler("test-key", "root-" + Guid.NewGuid().ToString("N"));
		var directory = await handler.CreateDirectoryAsync("backups/daily");
		// 45 000 bytes is well over 10 KB, so db_1.zip goes up as a large file; the 3000-byte and
		// 1-byte slices stay small.
		var large = new byte[45_000];
		Random.Shared.NextBytes(large);

		foreach (var (name, data) in new[] { ("db_1.zip", large), ("db_2.zip", large[..3000]), ("other.zip", large[..1]) })
		{
			long reported = 0;
			// Progress may arrive from several upload threads, so the highest done count seen is
			// kept; it must reach the file's full length.
			await handler.UploadFileAsync(new MemoryStream(data), directory.ObjectId, name, (done, total, ct) => { Interlocked.Exchange(ref reported, Math.Max(reported, done)); return Task.CompletedTask; });
			Assert.Equal(data.Length, reported);
		}

		var names = await handler.EnumerateObjectsAsync("backups/daily", "db_*", StorageObjectTypeEnum.File).Select(p => p.Name).ToArrayAsync();
		// Assert.Equal on arrays is order-sensitive, so db_1.zip must come before db_2.zip, and
		// the mask must leave out other.zip.
		Assert.Equal(["db_1.zip", "db_2.zip"], names);
		Assert.Equal(["daily"], await handler.EnumerateObjectsAsync("backups", null, StorageObjectTypeEnum.Directory).Select(p => p.Name).ToArrayAsync());

		var target = new MemoryStream();
		var file = await handler.DownloadFileAsync(target, "backups/daily/db_1.zip");
		Assert.Equal(large, target.ToArray());
		Assert.Equal(FileIntegrityCheckTypeEnum.All, await handler.CheckFileIntegrityAsync(target, file, FileIntegrityCheckTypeEnum.All));
		// Flipping the lowest bit of the second byte keeps the length but changes the content, so
		// the same file record must now fail its checksum.
		target.Position = 1;
		target.WriteByte((byte)(large[1] ^ 1));
		await Assert.ThrowsAsync<StorageObjectChecksumException>(() => handler.CheckFileIntegrityAsync(target, file));

		await handler.DeleteFileAsync(file.ObjectId);
		Assert.Equal(["db_2.zip"], await handler.EnumerateObjectsAsync(directory.ObjectId, "db_*").Select(p => p.Name).ToArrayAsync());
		// A second delete, and a download of the deleted id, both report a missing file rather
		// than a connection error.
		await Assert.ThrowsAsync<StorageFileNotFoundException>(() => handler.DeleteFileAsync(file.ObjectId));
		await Assert.ThrowsAsync<StorageFileNotFoundException>(() => handler.DownloadFileAsync(new MemoryStream(), file.ObjectId));
	}

	[Fact]
	public async Task WrongKeyIsRefused()
	{
		using var handler = CreateHandler("wrong-key", "");

		var error = await Assert.ThrowsAsync<StorageConnectionException>(() => handler.CreateDirectoryAsync("backups"));
		Assert.Contains("unauthorized", error.InnerException!.Message);
	}
}
