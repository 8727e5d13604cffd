/*
 * Converts the command timeout seconds, or the default when unset, to a TimeSpan.
 */
using Tortevik.SqlBak3.Common.Source.MySql;

namespace Tortevik.SqlBak3.App.Source.MySql.Ext;

internal static class MySqlSettingsExt
{
  internal static TimeSpan GetCommandTimeout(this IMySqlSettings settings) => TimeSpan.FromSeconds(settings.CommandTimeout ?? MySqlDefaults.CommandTimeout);
}
