/*
 * Replays downloaded binary log files into a database, one file at a time in log order.
 * mysqlbinlog first decodes each file into a SQL file beside it, keeping only events for the
 * chosen database and renaming the source database to the target. MySqlFileCommand then runs that
 * SQL over the same connection. Each SQL file is registered in a temporary-objects scope opened
 * for that file alone, and only the first file is read from StartPosition.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Command;
using Tortevik.SqlBak3.Common.Source.MySql;
using Tortevik.TemporaryObjects;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.BinaryLog;

internal class MySqlBinaryLogRestoreCommand : AbstractMySqlCommand, IMySqlCommand
{
  public MySqlBinaryLogRestoreCommand(MySqlConnection connection, ILogger logger) : base(connection, logger)
  {
  }
  public required string SourceDatabaseName { get; init; }
  public required string TargetDatabaseName { get; init; }
  public required IEnumerable<string> BinaryLogsFilePaths { get; init; }
  public required ulong StartPosition { get; init; }
  public ITemporaryObjectsHandler? TemporaryObjectsHandler { get; init; }
  public Helpers.MySqlDbmsEnum MySqlDbms { get; init; }
  public async Task ExecuteAsync(CancellationToken cancellationToken = default)
  {
    // Sorted by the index info parsed from each file name, so the caller's order does not matter;
    // the original full paths are kept for use.
    IEnumerable<string> binLogFilePaths = BinaryLogsFilePaths
      .Select(x => (OriginalPath: x, FileInfo: new MySqlBinaryLogIndexInfo(Path.GetFileName(x))))
      .OrderBy(x => x.FileInfo)
      .Select(x => x.OriginalPath);

    foreach (string binLogFilePath in binLogFilePaths)
    {
      // For example, /bak/mysql-bin.000005 yields /bak/mysql-bin.000005.sql beside the log.
      string sqlFilePath = binLogFilePath + ".sql";
      // One scope per file, disposed once that file's SQL has run or thrown, so its registrations
      // cover only that file.
      using (ITemporaryObjectsHandler? temporaryObjectsHandler = this.TemporaryObjectsHandler?.BeginScope())
      {
        temporaryObjectsHandler?.RegisterFile(sqlFilePath);
        // Each file's statements run before the next file is decoded, keeping the replay in log
        // order.
        await this.ExtractSqlFileAsync(binLogFilePath, sqlFilePath, cancellationToken)
          .ConfigureAwait(false);
        MySqlFileCommand command = new(this, sqlFilePath, this.Logger);
        await command.ExecuteAsync(cancellationToken).ConfigureAwait(false);
      }
    }
  }
  private async Task ExtractSqlFileAsync(string rawBinaryLogFilePath, string sqlFilePath, CancellationToken cancellationToken)
  {
    // The SQL file is also registered on the outer handler, not only on the per-file scope.
    this.TemporaryObjectsHandler?.RegisterFile(sqlFilePath);
    string programFilePath = await MySqlProgramEnum.MySqlBinLog
      .GetMySqlProgramFilePathAsync(this.Connection, this.Logger, cancellationToken)
      .ConfigureAwait(false);

    IEnumerable<string> EnumerateProgramArguments(string binaryLogFilePath, string sqlFilePath)
    {
      // Values are escaped for double quotes, matching the quotes placed around them below.
      string EscapeArgumentValue(string str)
      {
        return Helpers.MySqlHelper.EscapeConsoleArgumentValue(str,
          programName: MySqlProgramEnum.MySqlBinLog, isSingleQuote: false);
      }
      string sourceDatabaseName = EscapeArgumentValue(this.SourceDatabaseName);
      string targetDatabaseName = EscapeArgumentValue(this.TargetDatabaseName);
      // A random name used only as a rewrite destination on the MySQL path.
      string tempDatabaseName = EscapeArgumentValue(Path.GetRandomFileName());

      yield return $"\"{binaryLogFilePath}\"";
      yield return $"{CliArguments.Prefix}{CliArguments.MySqlBinaryLog.DisableLogBin}";
      // MariaDB's mysqlbinlog picks the events by their database name before it rewrites the name, MySQL's after.
      yield return $"{CliArguments.Prefix}{CliArguments.MySqlBinaryLog.Database}=\"{(this.MySqlDbms == Helpers.MySqlDbmsEnum.MariaDb ? sourceDatabaseName : targetDatabaseName)}\"";
      // The position is in the first file; the later ones are read from their start.
      if (binaryLogFilePath == BinaryLogsFilePaths.MinBy(x => new MySqlBinaryLogIndexInfo(Path.GetFileName(x)))) yield return $"{CliArguments.Prefix}{CliArguments.MySqlBinaryLog.StartPosition}={this.StartPosition}";
      // MySQL filters after rewriting, so events already on the target database are first moved to
      // the random name and then fail the --database filter, leaving only events renamed from the
      // source. The rule is skipped when source and target match, since it would then hide every
      // event.
      if (this.MySqlDbms != Helpers.MySqlDbmsEnum.MariaDb && sourceDatabaseName != targetDatabaseName) yield return $"{CliArguments.Prefix}{CliArguments.MySqlBinaryLog.RewriteDatabase}=\"{targetDatabaseName}->{tempDatabaseName}\"";
      // Used for both servers: with MariaDB the filter has already kept the source events, and
      // this renames them to the target.
      yield return $"{CliArguments.Prefix}{CliArguments.MySqlBinaryLog.RewriteDatabase}=\"{sourceDatabaseName}->{targetDatabaseName}\"";
      yield return $"{CliArguments.Prefix}{CliArguments.MySqlBinaryLog.ResultFile}=\"{sqlFilePath}\"";
    }
    // The program path is quoted so a folder containing spaces stays one argument.
    string commandLine = $"\"{programFilePath}\"" + ' ' + string.Join(' ', EnumerateProgramArguments(rawBinaryLogFilePath, sqlFilePath));
    await Utils.Shell.CommandHandler
      .ExecuteCommandAsync(new Utils.Shell.CommandInfo(commandLine), this.CreateCommandContext(this.Logger), cancellationToken)
      .ConfigureAwait(false);
  }
}
