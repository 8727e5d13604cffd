/*
 * Adds the connection settings of one SQL Server source to the shared source settings. These cover
 * the server address, integrated security or a user name and password, certificate trust,
 * encryption mode and both timeouts.
 */
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.Common.Source.MsSql;

namespace Tortevik.SqlBak3.App.Source.MsSql
{
	public interface IMsSqlSettings : ISourceSettingsBase
	{
		string DataSource {get;}
		bool IsIntegratedSecurity {get;}
		string? UserName {get;}
		string? UserPassword {get;}
		bool TrustServerCertificate {get;}
		int ConnectTimeout {get;}
		int CommandTimeout {get;}
		MsSqlConnectionEncryptEnum ConnectionEncrypt {get;}
	}
}
