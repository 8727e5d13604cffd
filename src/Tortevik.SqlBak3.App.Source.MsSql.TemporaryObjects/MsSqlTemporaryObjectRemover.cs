/*
 * Deletes a temporary SQL Server backup file named by an encoded token. It first tries to delete
 * the file directly from this process. When the file can't be seen or reached here, it goes
 * through the server that owns it instead. That route adds a throwaway backup device for the path
 * and drops it with the delfile option, so SQL Server deletes the file under its own account.
 * Failures inside both delete attempts are logged as warnings rather than thrown.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Tortevik.TemporaryObjects;
using Tortevik.Utils.Security;

namespace Tortevik.SqlBak3.App.Source.MsSql.TemporaryObjects
{
	internal class MsSqlTemporaryObjectRemover : ITemporaryObjectRemover
	{
		private readonly IStringProtector? _stringProtector;
		
		
		public MsSqlTemporaryObjectRemover(IStringProtector? dataProtector = null)
		{
			_stringProtector = dataProtector;
		}
		
		
		public bool RemoveObject(TemporaryObjectTypeEnum temporaryObjectType, string path, ILogger? logger)
		{
			// Only BackupFile tokens that parse are handled. Any other type or text returns false;
			// a parsed token returns true even if both delete attempts failed.
			var temporaryObjectInfo = (temporaryObjectType == TemporaryObjectTypeEnum.BackupFile) ? MsSqlTemporaryFileInfo.FromTemporaryObjectPath(path, _stringProtector) : null;
			
			if(temporaryObjectInfo != null)
			{
				bool processNow;
				try
				{
					if(File.Exists(temporaryObjectInfo.Path))
					{
						File.Delete(temporaryObjectInfo.Path);
						processNow = false;
					}
					else
					{
						processNow = true;
					}
				}
				catch(Exception exception)
				{
					// A missing directory or denied access here may still be reachable by the
					// server, so these cases fall through to the SQL route. Any other error is
					// logged and ends the attempt.
					if((exception is DirectoryNotFoundException) || (exception is UnauthorizedAccessException))
					{
						processNow = true;
					}
					else
					{
						processNow = false;
						
						logger?.LogWarning(exception, "{remover}. Failed to delete temporary object of the \"{objectType}\" type. Path: \"{path}\".", nameof(MsSqlTemporaryObjectRemover), temporaryObjectType, path);
					}
				}
				
				if(processNow)
				{
					logger?.LogTrace("{remover}. Trying to delete via SQL Server.", nameof(MsSqlTemporaryObjectRemover));
					
					try
					{
						var connectionStringBuilder = new SqlConnectionStringBuilder(temporaryObjectInfo.ConnectionString)
						{
							ConnectTimeout = 115
						};
						
						using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
						MsSqlHelper.OpenConnection(connection, logger);
						
						try
						{
							using var command = connection.CreateCommand();
							
							command.CommandTimeout =  15;
							
							// A fresh GUID in n format, 32 hex digits, keeps the device name from
							// clashing with existing devices.
							var deviceName = $"{Guid.NewGuid():n}";
							
							command.CommandText =
@"EXEC sp_addumpdevice 'disk', @deviceName, @path;
EXEC sp_dropdevice @deviceName, 'delfile';";
							command.Parameters.AddWithValue("@deviceName", deviceName);
							command.Parameters.AddWithValue("@path", temporaryObjectInfo.Path);
							command.ExecuteNonQuery();
						}
						finally
						{
							connection.Close();
						}
					}
					catch(Exception exception)
					{
						logger?.LogWarning(exception, "{remover}. Failed to delete temporary object of the \"{objectType}\" type. Path: \"{path}\".", nameof(MsSqlTemporaryObjectRemover), temporaryObjectType, path);
					}
				}
				
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
