/*
 * Command contracts over a shared base: one runs with no result, one streams objects of a given
 * class, and one returns a typed result.
 */
namespace Tortevik.SqlBak3.App.Source.MySql.Cli;

internal interface IMySqlCommand : IMySqlBaseCommand
{
  Task ExecuteAsync(CancellationToken cancellationToken = default);
}

internal interface IMySqlEnumerableCommand : IMySqlBaseCommand
{
  IAsyncEnumerable<T> SelectAsync<T>() where T : class, new();
}

internal interface IMySqlCommand<T> : IMySqlBaseCommand
{
  Task<T> ExecuteAsync(CancellationToken cancellationToken = default);
}
