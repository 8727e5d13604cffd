/*
 * Runs a MySQL statement through the mysql command-line program, either for its side effects or to
 * stream its XML output as objects of type T. Each run gets a new session Guid. Building the
 * command line may write the statement to a temporary .sql file filed under that session, and the
 * finally block of the run deletes that session's files. A linked token source adds CommandTimeout
 * on top of the caller's token, so the timeout can be told apart from cancellation by the caller.
 */
using System.Collections.Concurrent;
using System.Text;
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Utils;
using Tortevik.SqlBak3.App.Source.Common.Exceptions;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Command;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Connection;
using Tortevik.SqlBak3.App.Source.MySql.Ext;
using Tortevik.SqlBak3.App.Source.MySql.Helpers;
using Tortevik.SqlBak3.App.Utils.Shell;
using Tortevik.TemporaryObjects;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli;

internal class MySqlCommand : AbstractMySqlCommand, IMySqlCommand
{
    /// <summary>
    /// Stays null until read or set. The getter then caches the connection's setting, so a later
    /// change to that setting is not seen by this instance.
    /// </summary>
    private TimeSpan? _commandTimeout;
    /// <summary>
    /// Thread-safe map from execution session to the temporary script paths written for it, so
    /// overlapping runs of one instance keep separate lists.
    /// </summary>
    private readonly Lazy<ConcurrentDictionary<Guid, List<string>>> _tempFiles = new(isThreadSafe: true);

    public MySqlCommand(MySqlConnection connection, string command, ILogger logger) : base(connection, logger)
    {
        Command = command;
    }

    public MySqlCommand(IMySqlBaseCommand ownerCommand, string command, ILogger logger) : this(ownerCommand.Connection, command, logger)
    {
        AttachToCommand(ownerCommand);
    }

    public string Command { get; }

#pragma warning disable CA1033
    public TimeSpan CommandTimeout
    {
        get => _commandTimeout ??= Connection.Settings.GetCommandTimeout();
        set => _commandTimeout = value;
    }
#pragma warning restore CA1033

    public CommandExecModeEnum CommandExecMode { get; set; }

    public IAsyncEnumerable<T> SelectAsync<T>() where T : class, new()
    {
        Logger?.LogDebug("Selecting data objects using MySQL command: \"{command}\".", Command);
        // Nothing runs until the sequence is enumerated, and each enumeration is a separate
        // session with its own temporary files.
        return EnumerateCommandOutputAsync<T>();
    }

    public async Task ExecuteAsync(CancellationToken cancellationToken = default)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        var execSession = Guid.NewGuid();

        try
        {
            // The command line is built before the timer starts, so writing a script file and
            // finding the program are limited only by the caller's token, not by CommandTimeout.
            var commandLine = await GetCliCommandAsync(MySqlOutputFormatEnum.Plain, execSession, cancellationToken).ConfigureAwait(false);
            cts.CancelAfter(CommandTimeout);
            await CommandHandler.ExecuteCommandAsync(new(commandLine){Encoding = GetDefaultEncoding()}, this.CreateCommandContext(Logger), cts.Token).ConfigureAwait(false);
        }
        catch (Exception e) when (!e.IsCancellationException(cancellationToken))
        {
            // The filter has already let caller cancellation through unchanged, so a cancellation
            // seen here came from the linked source's timer.
            if (e.IsCancellationException(cts.Token))
            {
                throw new TimeoutException($"MySQL command execution timeout: \"{Command}\".", e);
            }

            throw new SourceUnexpectedException($"Failed to execute MySQL command: \"{Command}\".", e);
        }
        finally
        {
            // Runs after success, failure or cancellation alike, removing only this session's
            // files.
            DeleteTempFiles(execSession);
        }
    }

    private async Task<string> GetCliCommandAsync(MySqlOutputFormatEnum mySqlOutputFormat, Guid execSession, CancellationToken cancellationToken)
    {
        // The argument order is the connection-wide arguments, then --execute, then --xml if XML
        // output was asked for.
        var programArguments = await StringExtension.JoinAsync(" ", EnumerateProgramArgumentsAsync(mySqlOutputFormat, execSession), cancellationToken).ConfigureAwait(false);
        var programFilePath = await MySqlProgramEnum.MySql.GetMySqlProgramFilePathAsync(Connection, Logger, cancellationToken).ConfigureAwait(false);
        return $"\"{programFilePath}\" {programArguments}";
    }

    private async IAsyncEnumerable<string> EnumerateProgramArgumentsAsync(MySqlOutputFormatEnum mySqlOutputFormat, Guid execSession
        , [System.Runtime.CompilerServices.EnumeratorCancellation]CancellationToken cancellationToken = default)
    {
        foreach (var arg in Connection.EnumerateCommonCliArguments(MySqlProgramEnum.MySql))
        {
            yield return arg;
        }

        var commandArg = await GetExecuteArgValueAsync(execSession, cancellationToken).ConfigureAwait(false);

        yield return $"--execute=\"{commandArg}\"";

        if (mySqlOutputFormat == MySqlOutputFormatEnum.Xml)
        {
            yield return "--xml";
        }
    }

    private async Task<string> GetExecuteArgValueAsync(Guid execSession, CancellationToken cancellationToken)
    {
        string result;

        switch (CommandExecMode)
        {
            case CommandExecModeEnum.Auto:
                // Example: "SELECT 1" is passed inline, while "USE db" and "SELECT 1" joined by
                // Environment.NewLine split into two lines, which go to a file run with source.
                // Lines split by any other newline form count as one line.
                var commandLines = Command.Split(Environment.NewLine);

                if (commandLines.Length > 1)
                {
                    var scriptFilePath = await WriteSourceFileAsync(this, commandLines, execSession, cancellationToken).ConfigureAwait(false);
                    result = $"source \"{scriptFilePath}\"";
                }
                else
                {
                    result = Command;
                }

                break;

            case CommandExecModeEnum.CommandLineArg:
                result = Command;
                break;

            case CommandExecModeEnum.File:
                // File mode writes a script even for a single-line statement.
                commandLines = Command.Split(Environment.NewLine);
                var scriptFilePath_ = await WriteSourceFileAsync(this, commandLines, execSession, cancellationToken).ConfigureAwait(false);
                result = $"source \"{scriptFilePath_}\"";
                break;

            default:
                throw new DevException($"Unsupported {nameof(CommandExecMode)} value: \"{CommandExecMode}\".");
        }

        return result;
    }

    private void RegisterTempFile(Guid execSession, string filePath)
    {
        // GetOrAdd creates an empty list on the first file of a session.
        List<string> sessionTempFiles = _tempFiles.
                                        Value.
                                        GetOrAdd(execSession, static _ => []);

        sessionTempFiles.Add(filePath);

        // The file is also recorded with the connection's temporary objects handler, if one is
        // set.
        Connection.TemporaryObjectsHandler?.RegisterFile(filePath);
    }

    private void DeleteTempFiles(Guid execSession)
    {
        // The entry is removed before deleting, so a second call for the same session finds
        // nothing to do.
        _tempFiles.Value.Remove(execSession, out var sessionTempFiles);

        sessionTempFiles?.ForEach(filePath =>
        {
            // Each file has its own try, so one failed delete is logged and the rest are still
            // handled. The handler unregisters a file only after it is deleted or found missing.
            try
            {
                if (File.Exists(filePath))
                {
                    Logger?.LogTrace( "Deleting temporary file: \"{filePath}\".", filePath);
                    File.Delete(filePath);
                    Logger?.LogTrace( "Temporary file deleted: \"{filePath}\".", filePath);
                }

                Connection.TemporaryObjectsHandler?.UnregisterFile(filePath);
            }
            catch (Exception exc)
            {
                Logger?.LogError(exc, "Failed to delete temporary file: \"{filePath}\".", filePath);
            }
        });
    }

    private async IAsyncEnumerable<T> EnumerateCommandOutputAsync<T>([System.Runtime.CompilerServices.EnumeratorCancellation]CancellationToken cancellationToken = default) where T : class, new()
    {
        var execSession = Guid.NewGuid();

        try
        {
            var commandLine = await GetCliCommandAsync(MySqlOutputFormatEnum.Xml, execSession, cancellationToken).ConfigureAwait(false);

            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // The timer covers the whole iteration, including time the consumer spends between
            // items.
            cts.CancelAfter(CommandTimeout);

            var outputEnumerable = CommandHandler.EnumerateXmlOutputAsync<T>(new(commandLine){Encoding = GetDefaultEncoding()}, this.CreateCommandContext(Logger));

            await foreach (var dataObject in outputEnumerable.WithCancellation(cts.Token).ConfigureAwait(false))
            {
                yield return dataObject;
            }
        }
        finally
        {
            // Runs when iteration finishes, throws, or the consumer disposes the enumerator early.
            DeleteTempFiles(execSession);
        }
    }

    internal static async Task<string> WriteSourceFileAsync(MySqlCommand command, string[] commandLines, Guid execSession, CancellationToken cancellationToken)
    {
        // A random name with a .sql extension, placed in the connection's working folder.
        var tempFileName = Path.ChangeExtension(Path.GetRandomFileName(), ".sql");
        var tempFilePath = Path.Combine(command.Connection.WorkingFolder, tempFileName);

        // The path is registered before the file is created, so a failed write still leaves the
        // path to clean up.
        command.RegisterTempFile(execSession, tempFilePath);

        await using var streamWriter = File.CreateText(tempFilePath);

        foreach (var commandLine in commandLines)
        {
            await streamWriter.WriteLineAsync(commandLine.AsMemory(), cancellationToken).ConfigureAwait(false);
        }

        // The escaped path is returned for use inside the source command, not the raw path.
        return MySqlHelper.EscapeSourceFilePathArgumentValue(tempFilePath, MySqlProgramEnum.MySql);
    }
}
