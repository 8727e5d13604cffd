/*
 * Runs psql with a single command and either discards its output or turns it into objects.
 * ExecuteAsync and SelectAsync both go through LoadOutputAsync, which builds the psql command line
 * from the connection's common arguments, bounds the run by CommandTimeout and maps failures to
 * timeout or source exceptions. SelectAsync also passes --csv and hands the output to ParseCsv;
 * the first CSV row names the properties of T to fill.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.Common.Exceptions;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;
using Tortevik.SqlBak3.App.Source.PgSql.Ext;
using Tortevik.SqlBak3.App.Utils.Shell;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Command;

/// <summary>
/// Runs an SQL command with psql (<c>--command</c>); a select reads psql's CSV output into objects.
/// </summary>
/// <remarks>The command text goes between double quotes on the shell's command line, so the caller escapes it for that.</remarks>
internal class PgSqlCommand : AbstractPgSqlCommand, IPgSqlCommand
{
    private TimeSpan? _commandTimeout;

    public PgSqlCommand(PgSqlConnection connection, string command, ILogger? logger) : base(connection, logger)
    {
        Command = command;
    }

    public string Command { get; }

    public TimeSpan CommandTimeout
    {
        // The timeout is read from the connection settings on first use and then kept, unless a
        // caller has set it first.
        get => _commandTimeout ??= Connection.Settings.GetCommandTimeout();
        set => _commandTimeout = value;
    }

    public IAsyncEnumerable<T> SelectAsync<T>() where T : class, new()
    {
        Logger?.LogDebug("Selecting data objects using PostgreSQL command: \"{command}\".", Command);
        // Nothing runs until the sequence is enumerated; psql's whole output is then loaded before
        // the first object is yielded.
        return EnumerateCommandOutputAsync<T>();
    }

    /// <summary>
    /// Passes no output format, so psql keeps its default output, and the returned lines are
    /// dropped.
    /// </summary>
    public Task ExecuteAsync(CancellationToken cancellationToken = default) => LoadOutputAsync(null, cancellationToken);

    private async Task<IReadOnlyList<string>> LoadOutputAsync(string? outputFormatArgument, CancellationToken cancellationToken)
    {
        // A linked source lets the timeout cancel psql while the catch below can still tell it
        // apart from the caller's own cancellation.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        try
        {
            var programFilePath = await GetPgSqlProgramFilePathAsync(PgSqlProgramEnum.PgSql, cancellationToken).ConfigureAwait(false);
            var programArguments = string.Join(" ", Connection.EnumerateCommonCliArguments(PgSqlProgramEnum.PgSql));
            // The output format argument carries its own trailing space ("--csv ") so it sits
            // directly before --command; null leaves nothing there.
            var commandInfo = CreateCommandInfo($"\"{programFilePath}\" {programArguments} {outputFormatArgument}--command=\"{Command}\"", null);
            // The timer starts only after the program path is found, so the lookup does not count
            // against CommandTimeout.
            cts.CancelAfter(CommandTimeout);
            return await CommandHandler.LoadConsoleOutputAsync(commandInfo, this.CreateCommandContext(Logger), cts.Token).ConfigureAwait(false);
        }
        catch (Exception e) when (!e.IsCancellationException(cancellationToken))
        {
            // Reached only when the caller did not cancel, so a cancelled linked token means
            // CommandTimeout elapsed.
            if (e.IsCancellationException(cts.Token))
            {
                throw new TimeoutException($"PostgreSQL command execution timeout: \"{Command}\".", e);
            }

            throw new SourceUnexpectedException($"Failed to execute PostgreSQL command: \"{Command}\". {e.Message}", e);
        }
    }

    private async IAsyncEnumerable<T> EnumerateCommandOutputAsync<T>([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        where T : class, new()
    {
        // Lines are joined again with \n so ParseCsv can rebuild quoted fields that span several
        // lines.
        var rows = ParseCsv(string.Join("\n", await LoadOutputAsync("--csv ", cancellationToken).ConfigureAwait(false)));
        // Header names map to public instance properties of T, ignoring case. A column with no
        // matching property gets null, and the Where below skips its values. Empty output gives no
        // header and no objects.
        var properties = rows.FirstOrDefault()?
            .Select(name => typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase))
            .ToArray() ?? [];
        foreach (var row in rows.Skip(1))
        {
            var result = new T();
            // Zip stops at the shorter of the header and the row, so extra fields in either are
            // ignored.
            foreach (var (property, value) in properties.Zip(row).Where(x => x.First is not null))
            {
                var type = Nullable.GetUnderlyingType(property!.PropertyType) ?? property.PropertyType;
                // An empty field becomes null only for a Nullable<> property. Any other value is
                // converted with the invariant culture: for an int? property "42" gives 42 and ""
                // gives null, while for a string property "" stays "".
                property.SetValue(result, value.Length == 0 && type != property.PropertyType ? null : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
            }
            yield return result;
        }
    }

    /// <summary>
    /// Splits psql's <c>--csv</c> output into rows of fields: quoted fields may hold commas, quotes (doubled) and line breaks.
    /// </summary>
    private static List<List<string>> ParseCsv(string text)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        var isQuoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (isQuoted)
            {
                // Inside quotes a doubled quote adds one quote and skips its twin, and a single
                // quote closes the quoting, so "a""b" reads as a"b.
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
                else isQuoted = false;
            }
            else if (c == '"') isQuoted = true;
            else if (c is ',' or '\n')
            {
                // Outside quotes a comma or newline ends the field, and a newline also ends the
                // row: "a,b\n1,2" gives [[a,b],[1,2]].
                row.Add(field.ToString());
                field.Clear();
                if (c == '\n')
                {
                    rows.Add(row);
                    row = [];
                }
            }
            else field.Append(c);
        }
        // Text without a trailing newline leaves the last field pending, and it is flushed here. A
        // trailing newline adds no empty row.
        if (field.Length > 0 || row.Count > 0)
        {
            row.Add(field.ToString());
            rows.Add(row);
        }
        return rows;
    }
}
