/*
 * Represents one database entry in a PostgreSQL backup job and is serialized through
 * JsonStringObjectConverter; its constructor stores the given name as ObjectName.
 */
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Converters;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.PgSql;

[JsonConverter(typeof(JsonStringObjectConverter<PgSqlDatabaseBackupSettingsDc>))]
internal class PgSqlDatabaseBackupSettingsDc : AbstractObjectBackupSettingsDc
{
   public PgSqlDatabaseBackupSettingsDc(string objectName)
   {
      ObjectName = objectName;
   }
}
