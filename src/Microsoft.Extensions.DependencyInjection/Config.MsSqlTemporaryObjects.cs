/*
 * Registers the SQL Server temporary backup-file remover as the one shared ITemporaryObjectRemover
 * instance for the whole service provider.
 */
using Tortevik.SqlBak3.App.Source.MsSql.TemporaryObjects;
using Tortevik.TemporaryObjects;

namespace Microsoft.Extensions.DependencyInjection
{
	public static partial class Config
	{
		public static IServiceCollection UseMsSqlTemporaryObjectsRemover(this IServiceCollection services)
		{
			return services.AddSingleton<ITemporaryObjectRemover, MsSqlTemporaryObjectRemover>();
		}
	}
}
