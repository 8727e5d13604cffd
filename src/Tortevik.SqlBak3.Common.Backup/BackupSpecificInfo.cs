using System.Text.Json.Serialization;
using Tortevik.SqlBak3.Common.Source.MySql;

namespace Tortevik.SqlBak3.Common.Backup;

/// <summary>
/// What a source type records about a backup beside its files (e.g. a MySQL binary log position).
/// </summary>
[JsonDerivedType(typeof(MySqlDumpSpecificInfo), "mysql_dump")]
[JsonDerivedType(typeof(MySqlBinaryLogSpecificInfo), "mysql_binary_log")]
public abstract record BackupSpecificInfo
{
}
