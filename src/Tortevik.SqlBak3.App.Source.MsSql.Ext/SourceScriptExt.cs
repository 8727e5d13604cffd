/*
 * Turns a SourceScript into a SqlCommand on the given connection by copying its text, timeout and
 * parameters. A null parameter value becomes DBNull.Value because ADO.NET treats a parameter with
 * a null Value as omitted.
 */
using Microsoft.Data.SqlClient;
using Tortevik.SqlBak3.App.Source.Common;

namespace Tortevik.SqlBak3.App.Source.MsSql.Ext
{
	internal static class SourceScriptExt
	{
		internal static SqlCommand ToSqlCommand(this SourceScript script, SqlConnection connection)
		{
			var ret = connection.CreateCommand();
			
			ret.CommandText = script.Text;
			ret.CommandTimeout = script.CommandTimeout;
			
			var parameters = script.Parameters.Select(p => p.ToSqlParameter()).ToArray();
			ret.Parameters.AddRange(parameters);
			
			return ret;
		}
		
		internal static SqlParameter ToSqlParameter(this SourceScriptParameter parameter) => new SqlParameter(parameter.Name, (object?)parameter.Value ?? DBNull.Value);
	}
}
