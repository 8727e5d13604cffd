/*
 * Registers the archive handler factory with the dependency injection container through an
 * extension method.
 */
using Microsoft.Extensions.DependencyInjection;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Archive.Factory;

namespace Microsoft.Extensions.DependencyInjection;

public static partial class Config {
  /// <summary>
  /// AddSingleton means one ArchiveHandlerFactory serves every IArchiveHandlerFactory request;
  /// returning the collection lets registrations chain.
  /// </summary>
  public static IServiceCollection UseDefaultArchiveHandleFactory(this IServiceCollection services) => services.AddSingleton<IArchiveHandlerFactory, ArchiveHandlerFactory>();
}
