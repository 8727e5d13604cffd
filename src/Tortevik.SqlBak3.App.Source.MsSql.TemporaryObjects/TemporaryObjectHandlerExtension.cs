/*
 * Registers, unregisters and releases SQL Server backup files with a temporary-objects handler,
 * passing each file as the token built from its path and connection string. Tokens are cached per
 * (path, connection string) pair, and every method fetches them through the same GetOrAdd. As a
 * result, a later call receives exactly the token the first call produced. The protector passed in
 * is used only when a pair's token is first built.
 */
using Tortevik.TemporaryObjects;
using Tortevik.Utils.Security;

namespace Tortevik.SqlBak3.App.Source.MsSql.TemporaryObjects
{
	internal static class TemporaryObjectHandlerExtension
	{
		// The protector encrypts with a random nonce: a file is unregistered or released under the path it was registered with.
		private static readonly System.Collections.Concurrent.ConcurrentDictionary<(string, string), string> TemporaryObjectPaths = new();
		
		public static void RegisterMsSqlBackupFile(this ITemporaryObjectsHandler handler, string path, string connectionString, IStringProtector? stringProtector = null)
		{
			var temporaryFileInfo = new MsSqlTemporaryFileInfo(path, connectionString);
			
			// Under concurrent calls, GetOrAdd may run the factory more than once, but it stores
			// only one result and returns that result to all callers.
			handler.RegisterObject(TemporaryObjectTypeEnum.BackupFile, TemporaryObjectPaths.GetOrAdd((path, connectionString), _ => temporaryFileInfo.ToTemporaryObjectPath(stringProtector)));
		}
		
		public static void UnregisterMsSqlBackupFile(this ITemporaryObjectsHandler handler, string path, string connectionString, IStringProtector? stringProtector = null)
		{
			var temporaryFileInfo = new MsSqlTemporaryFileInfo(path, connectionString);
			
			handler.UnregisterObject(TemporaryObjectTypeEnum.BackupFile, TemporaryObjectPaths.GetOrAdd((path, connectionString), _ => temporaryFileInfo.ToTemporaryObjectPath(stringProtector)));
		}
		
		public static void ReleaseMsSqlBackupFile(this ITemporaryObjectsHandler handler, string path, string connectionString, IStringProtector? stringProtector = null)
		{
			var temporaryFileInfo = new MsSqlTemporaryFileInfo(path, connectionString);
			
			handler.ReleaseObject(TemporaryObjectTypeEnum.BackupFile, TemporaryObjectPaths.GetOrAdd((path, connectionString), _ => temporaryFileInfo.ToTemporaryObjectPath(stringProtector)));
		}
		
		/// <summary>
		/// Handles each path in order with the same connection string and protector. An empty
		/// sequence does nothing.
		/// </summary>
		public static void RegisterMsSqlBackupFiles(this ITemporaryObjectsHandler handler, IEnumerable<string> paths, string connectionString, IStringProtector? stringProtector = null)
		{
			foreach(var path in paths)
			{
				RegisterMsSqlBackupFile(handler, path, connectionString, stringProtector);
			}
		}

		public static void UnregisterMsSqlBackupFiles(this ITemporaryObjectsHandler handler, IEnumerable<string> paths, string connectionString, IStringProtector? stringProtector = null)
		{
			foreach(var path in paths)
			{
				UnregisterMsSqlBackupFile(handler, path, connectionString, stringProtector);
			}
		}
	}
}
