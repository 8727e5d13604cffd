using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Converters;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MySql;

/// <summary>
/// Class holds mysql database settings for a job.
/// </summary>
[JsonConverter(typeof(JsonStringObjectConverter<MySqlDatabaseBackupSettingsDc>))]
internal class MySqlDatabaseBackupSettingsDc : AbstractObjectBackupSettingsDc
{
    /// <summary>
    /// The only constructor, so every instance needs an object name, which is stored in the
    /// inherited ObjectName.
    /// </summary>
    public MySqlDatabaseBackupSettingsDc(string objectName)
    {
        ObjectName = objectName;
    }
}
