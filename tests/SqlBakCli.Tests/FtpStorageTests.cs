using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.SqlBak3.App.Storage.FTP;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.SqlBak3.Common.Storage.Ftp;

namespace SqlBakCli.Tests;

/// <summary>
/// The FTP and SFTP storages against the servers that tests/services starts (same ports, users and folders).
/// </summary>
public class FtpStorageTests
{
	/// <summary>
	/// Local folder holding the servers' home folders and the SFTP key files; uploads are read back
	/// from here.
	/// </summary>
	private const string Services = "/tmp/sqlbak-cli-services";

	/// <summary>
	/// Shared options. The test reads uploads at home/folder, so an empty Path here means paths are
	/// relative to the login user's home. Names are UTF-8, there is no speed limit, and checksum
	/// validation is on.
	/// </summary>
	private abstract record ServerSettings(int ServerPort, string UserName, string Password) : IFtpSettingsBase
	{
		public string Path => "";
		public string ServerName => "127.0.0.1";
		public Encoding Encoding => Encoding.UTF8;
		public int Timeout => 10_000;
		public int? MaxTransferSpeed => null;
		public bool UseLargeBuffers => false;
		public int? KeepAliveDuringTransferInterval => null;
		public bool ValidateFileChecksum => true;
	}

	/// <summary>
	/// Plain FTP on port 2121 as user sqlbak, in passive mode, with SslMode None and no proxy.
	/// </summary>
	private sealed record FtpSettings(string Password) : ServerSettings(2121, "sqlbak", Password), FtpObjectsHandler.IStorageSettings
	{
		public IFtpProxySettings? ProxySettings => null;
		public FtpSslModeEnum SslMode => FtpSslModeEnum.None;
		public bool Passive => true;
		public bool ConnectPassiveLater => false;
		public bool DisableInvalidPassiveModeAddressWorkaround => false;
		public bool EnableControlConnectionFlushing => false;
		public bool PauseBeforeUploadClose => false;
		public bool EnableMLST => true;
		public string ServerCertificateThumbprint => null!;
		public bool TrustServerCertificate => false;
	}

	/// <summary>
	/// SFTP on port 2222 as user sqlbak-sftp. It uses password authentication by default; the key
	/// test passes the private key bytes and the expected MD5 host fingerprint.
	/// </summary>
	private sealed record SftpSettings(string Password, SftpAuthenticationMethodEnum AuthenticationMethod = SftpAuthenticationMethodEnum.Password,
		byte[] SshPrivateKeyData = null!, byte[] ServerFingerprintMD5 = null!) : ServerSettings(2222, "sqlbak-sftp", Password), SftpObjectsHandler.IStorageSettings
	{
		public ISftpProxySettings? ProxySettings => null;
		public string? SshPrivateKeyPassword => null;
	}

	private static IStorageObjectsHandler Ftp(string password) => new FtpObjectsHandler(new FtpSettings(password), NullLogger<FtpObjectsHandler>.Instance);

	private static IStorageObjectsHandler Sftp(SftpSettings settings) => new SftpObjectsHandler(settings, NullLogger<SftpObjectsHandler>.Instance);

	private static async Task UploadListDownloadAndDelete(IStorageObjectsHandler handler, string home)
	{
		// A new folder per call keeps repeated runs and the two protocols from seeing each other's
		// files.
		string folder = $"run-{Guid.NewGuid():N}";
		var directory = await handler.CreateDirectoryAsync(folder);
		var data = RandomNumberGenerator.GetBytes(300_000);
		long? reported = null;

		foreach (var name in new[] { "db_1.zip", "db_2.zip" })
		{
			await handler.UploadFileAsync(new MemoryStream(data), directory.ObjectId, name, (done, total, ct) => { reported = done; return Task.CompletedTask; });
		}
		await handler.UploadFileAsync(new MemoryStream([1]), directory.ObjectId, "other.zip");

		Assert.Equal(data.Length, reported);
		// Reads the upload straight from the server's disk, bypassing the handler, so a faulty
		// download cannot hide a faulty upload.
		Assert.Equal(data, File.ReadAllBytes(Path.Combine(home, folder, "db_2.zip")));
		Assert.Equal(["db_1.zip", "db_2.zip"], await handler.EnumerateObjectsAsync(folder, "db_*.*", StorageObjectTypeEnum.File).Select(p => p.Name).OrderBy(p => p).ToArrayAsync());

		var target = new MemoryStream();
		var file = await handler.DownloadFileAsync(target, $"{folder}/db_1.zip");
		Assert.Equal(data, target.ToArray());

		await handler.DeleteFileAsync(file.ObjectId);
		Assert.Equal(["db_2.zip", "other.zip"], await handler.EnumerateObjectsAsync(folder).Select(p => p.Name).OrderBy(p => p).ToArrayAsync());
		// A second delete of the same id must raise StorageFileNotFoundException on both
		// protocols, as it does on the folder storage.
		await Assert.ThrowsAsync<StorageFileNotFoundException>(() => handler.DeleteFileAsync(file.ObjectId));
	}

	[Fact]
	public async Task FtpUploadsListsDownloadsAndDeletesFiles()
	{
		using var handler = Ftp("ftp-secret");
		await UploadListDownloadAndDelete(handler, $"{Services}/ftp-home");
	}

	[Fact]
	public async Task SftpUploadsListsDownloadsAndDeletesFiles()
	{
		using var handler = Sftp(new SftpSettings("sftp-secret"));
		await UploadListDownloadAndDelete(handler, $"{Services}/sftp-home");
	}

	[Fact]
	public async Task WrongPasswordsFailToConnect()
	{
		using var ftp = Ftp("wrong");
		using var sftp = Sftp(new SftpSettings("wrong"));

		// Assert.ThrowsAsync wants the exact type, so each login failure must surface as
		// StorageConnectionException, not a protocol-specific exception.
		await Assert.ThrowsAsync<StorageConnectionException>(() => ftp.GetLocationInfoAsync());
		await Assert.ThrowsAsync<StorageConnectionException>(() => sftp.GetLocationInfoAsync());
	}

	[Fact]
	public async Task SftpLogsInWithAPrivateKeyOnlyToTheKnownServer()
	{
		var key = File.ReadAllBytes($"{Services}/sftp/client_key");
		// host_key.pub is an OpenSSH public-key line, and its second space-separated field is the
		// Base64 key blob. The MD5 of that blob is the fingerprint the handler must match.
		var hostKey = Convert.FromBase64String(File.ReadAllText($"{Services}/sftp/host_key.pub").Split(' ')[1]);
		// The password is null because public-key authentication uses only the key bytes.
		using var handler = Sftp(new SftpSettings(null!, SftpAuthenticationMethodEnum.PublicKey, key, MD5.HashData(hostKey)));
		using var other = Sftp(new SftpSettings(null!, SftpAuthenticationMethodEnum.PublicKey, key, new byte[16]));
		string name = $"key-{Guid.NewGuid():N}.bak";

		await handler.UploadFileAsync(new MemoryStream([1, 2, 3]), StorageObjectId.RootDirectory, name);

		Assert.Equal([1, 2, 3], File.ReadAllBytes($"{Services}/sftp-home/{name}"));
		// other differs from handler only in the expected host fingerprint. Its failure to connect
		// therefore shows that the fingerprint is checked before any transfer.
		await Assert.ThrowsAsync<StorageConnectionException>(() => other.GetLocationInfoAsync());
	}
}
