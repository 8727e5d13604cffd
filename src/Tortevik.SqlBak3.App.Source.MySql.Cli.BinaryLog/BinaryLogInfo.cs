/*
 * Reads the server variables log_bin and binlog_format with one query and reports whether binary
 * logging is on and which format it uses. LoadAsync works with a connection in either state. It
 * opens a closed connection for the query and closes it again afterwards. An already open
 * connection is left open.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.MySql.Data;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.BinaryLog;

internal class BinaryLogInfo
{
    private BinaryLogInfo(MySqlVariableRecord[] mySqlVariableRecords)
    {
        // Single throws if the query returned no row or several rows for a name. Logging counts as
        // enabled only when the value is exactly "ON", compared case-sensitively.
        IsEnabled = mySqlVariableRecords.Single(x => "log_bin".Equals(x.Variable_Name, StringComparison.OrdinalIgnoreCase)).Value == "ON";
        Format = mySqlVariableRecords.Single(x => "binlog_format".Equals(x.Variable_Name, StringComparison.OrdinalIgnoreCase)).Value
            ?? throw new NullReferenceException("binlog_format has null value.");
    }

    public bool IsEnabled { get; }
    public string? Format { get; }

    public static async Task<BinaryLogInfo> LoadAsync(MySqlConnection connection, ILogger? logger,
        CancellationToken cancellationToken = default)
    {
        // Remembers the starting state so the finally block closes only a connection this method
        // opened itself, even when the query fails.
        bool isConnectionOpened = connection.IsOpened;
        if (!isConnectionOpened)
        {
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        }

        try
        {
            var mySqlVariableRecords = await new MySqlCommand(connection,
                        MySqlVariableRecord.GetSelectItemsByNameCommandText("log_bin", "binlog_format"), logger)
                    .SelectAsync<MySqlVariableRecord>()
                    .ToArrayAsync(cancellationToken)
                    .ConfigureAwait(false);
            return new BinaryLogInfo(mySqlVariableRecords);
        }
        finally
        {
            if (!isConnectionOpened)
            {
                await connection.CloseAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
