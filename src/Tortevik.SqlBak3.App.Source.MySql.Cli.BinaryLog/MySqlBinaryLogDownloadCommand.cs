/*
 * Downloads binary log files from a remote server into the backup folder by running mysqlbinlog in
 * raw mode. ExecuteAsync drains an async stream that splits the requested logs into chunks. For
 * each chunk it builds one command line, runs it through the shell command handler and yields the
 * local paths that run should produce. The target folder and chunk size are read lazily and then
 * cached, and the connection comes from the owner command.
 */
using System.Runtime.CompilerServices;

using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Command;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Connection;
using Tortevik.SqlBak3.Common.Source.MySql;
using Tortevik.TemporaryObjects;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.BinaryLog;

internal class MySqlBinaryLogDownloadCommand : AbstractMySqlCommand, IMySqlCommand<string[]>
{
  /// <summary>
  /// At most this many logs go to one mysqlbinlog run: with 10 logs, Chunk yields groups of 4, 4
  /// and 2, so the program runs three times.
  /// </summary>
  private const int DefaultChunkSize = 4;
  public MySqlBinaryLogDownloadCommand(IMySqlBaseCommand ownerCommand, ILogger logger) :
    base(ownerCommand.Connection, logger)
  {
    this.AttachToCommand(ownerCommand);
  }
  public required IEnumerable<MySqlBinaryLogIndexInfo> BinaryLogIndexes { get; init; }
  public required BinaryLogBackupParams BackupParams { get; init; }
  public required BinaryLogBackupContext Context { get; init; }
  /// <summary>
  /// Falls back to DefaultChunkSize when no value was set; a value of zero or less makes Chunk
  /// throw once the download starts.
  /// </summary>
  public int ChunkSize { get => this._chinkSize ??= DefaultChunkSize; init => this._chinkSize = value; }
  private int? _chinkSize;
  /// <summary>
  /// Read once from BackupParams and reused, so every chunk writes into, and reports paths under,
  /// the same folder.
  /// </summary>
  protected string TargetFolder => this._targetFolder ??= this.BackupParams.BackupFolder;
  private string? _targetFolder;
  public async Task<string[]> ExecuteAsync(CancellationToken cancellationToken = default)
  {
    // The token given to ToArrayAsync reaches DownloadChunksAsync through its
    // EnumeratorCancellation parameter, so it is checked between chunks and passed into each run.
    Task<string[]> task = this.DownloadAsync().ToArrayAsync(cancellationToken).AsTask();
    string[] result = await task.ConfigureAwait(false);
    return result;
  }
  private IAsyncEnumerable<string> DownloadAsync()
  {
    return this.DownloadChunksAsync();
  }
  private async IAsyncEnumerable<string> DownloadChunksAsync(
    [EnumeratorCancellation] CancellationToken cancellationToken = default)
  {
    foreach (MySqlBinaryLogIndexInfo[] binLogs in this.BinaryLogIndexes.Chunk(this.ChunkSize))
    {
      cancellationToken.ThrowIfCancellationRequested();
      string[] binLogFiles = await this.DownloadAsync(binLogs, cancellationToken).ConfigureAwait(false);
      foreach (string binLogFile in binLogFiles)
      {
        yield return binLogFile;
      }
    }
  }
  private async Task<string[]> DownloadAsync(
    MySqlBinaryLogIndexInfo[] binLogs, CancellationToken cancellationToken)
  {
    // Predicts each local path as the target folder plus the file name part of the log's string
    // form, which is where raw mode writes given the result-file prefix built below.
    string[] binLogFiles = [.. binLogs.Select(x => Path.Combine(this.TargetFolder, Path.GetFileName((string)x)))];
    // Registered before the program runs, so files from a failed or cancelled run are already
    // known to the handler.
    this.Context.TemporaryObjectsHandler?.RegisterFiles(binLogFiles);
    string commandString = await GetCliCommandAsync(binLogs, cancellationToken)
      .ConfigureAwait(false);
    await Utils.Shell.CommandHandler
      .ExecuteCommandAsync(new Utils.Shell.CommandInfo(commandString), this.CreateCommandContext(this.Logger), cancellationToken)
      .ConfigureAwait(false);
    // These paths are computed from the names, not read back from the program's output.
    return binLogFiles;
  }
  private async Task<string> GetCliCommandAsync(
    MySqlBinaryLogIndexInfo[] binLogs, CancellationToken cancellationToken)
  {
    string programFilePath = await MySqlProgramEnum.MySqlBinLog
      .GetMySqlProgramFilePathAsync(this.Connection, this.Logger, cancellationToken)
      .ConfigureAwait(false);
    string programArguments = string.Join(' ', this.EnumerateProgramArguments(binLogs));
    return $"\"{programFilePath}\" {programArguments}";
  }
  private IEnumerable<string> EnumerateProgramArguments(MySqlBinaryLogIndexInfo[] binLogs)
  {
    foreach (string cliArg in this.Connection
      .EnumerateCommonCliArguments(MySqlProgramEnum.MySqlBinLog))
    {
      yield return cliArg;
    }

    // Reading from the remote server in raw mode makes mysqlbinlog copy the log files as they are
    // instead of decoding them to SQL.
    yield return $"{Cli.CliArguments.Prefix}{Cli.CliArguments.MySqlBinaryLog.ReadFromRemoteServer}";
    yield return $"{Cli.CliArguments.Prefix}{Cli.CliArguments.MySqlBinaryLog.Raw}";
    // In raw mode the result-file value is a prefix for each output name; forward slashes and a
    // closing slash turn it into a folder, so C:\bak becomes C:/bak/ and each log lands directly
    // inside it.
    string targetFolder = this.TargetFolder
        .Replace(Path.DirectorySeparatorChar, '/')
        .Replace(Path.AltDirectorySeparatorChar, '/');
    if (!targetFolder.EndsWith('/'))
    {
      targetFolder += '/';
    }
    yield return $"{Cli.CliArguments.Prefix}{Cli.CliArguments.MySqlBinaryLog.ResultFile}=\"{targetFolder}\"";

    foreach (MySqlBinaryLogIndexInfo binLog in binLogs)
    {
      yield return $" \"{binLog}\"";
    }
  }
}
