using Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli;

/// <summary>
/// The connection, plus optional callbacks for lines read from stdout and stderr.
/// </summary>
internal interface IPgSqlBaseCommand
{
  PgSqlConnection Connection { get; }

  /// <summary>
  /// An optional output delegate that are invoked asynchronously whenever a message is arrived from the standard stdout.
  /// </summary>
  Func<string, CancellationToken, Task>? OutputStringReceivedAsync { get; }

  /// <summary>
  /// An optional output delegate that are invoked whenever a message is arrived from the standard stderr.
  /// </summary>
  Func<string, CancellationToken, Task>? ErrorStringReceivedAsync { get; }
}

/// <summary>
/// A command that returns no result.
/// </summary>
internal interface IPgSqlCommand : IPgSqlBaseCommand
{
  Task ExecuteAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// A command that returns a T result.
/// </summary>
internal interface IPgSqlCommand<T> : IPgSqlBaseCommand
{
  Task<T> ExecuteAsync(CancellationToken cancellationToken = default);
}
