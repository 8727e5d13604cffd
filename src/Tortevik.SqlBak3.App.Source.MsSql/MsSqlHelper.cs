/*
 * Shared SQL Server helpers. They classify a database by name as system, temporary or custom, and
 * hold JSON options that leave out null members. They also open a connection so that a failure is
 * logged and rethrown as a SourceConnectionException that names the data source.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.Common.Exceptions;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Source.MsSql;

internal static class MsSqlHelper
{
	internal const string TempDbName = "tempdb";

	private static readonly string[] SystemDbNames = ["master", "model", "msdb"];

	internal static JsonSerializerOptions SerializerOptions { get; } = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

	internal static SourceObjectTypeEnum GetObjectTypeByName(string name)
	{
		// Matching ignores case, so "MASTER" is a system database and "TempDB" the temporary one;
		// every other name is custom.
		if (SystemDbNames.Contains(name, StringComparer.OrdinalIgnoreCase))
		{
			return SourceObjectTypeEnum.MSSQL_System;
		}

		return string.Equals(name, TempDbName, StringComparison.OrdinalIgnoreCase) ? SourceObjectTypeEnum.MSSQL_Temporary : SourceObjectTypeEnum.MSSQL_Custom;
	}

	internal static void OpenConnection(SqlConnection connection, ILogger? logger)
	{
		try
		{
			connection.Open();
		}
		catch (Exception exception)
		{
			logger?.LogWarning(exception, "Failed to connect to SQL Server \"{dataSource}\".", connection.DataSource);

			throw new SourceConnectionException(string.Format(MsSqlStrings.ERROR_FailedToConnectToServer1, connection.DataSource), exception);
		}
	}
}
