using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Converters;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MsSql;

/// <summary>
/// Class holds mssq database settings for a job.
/// </summary>
[JsonConverter(typeof(JsonStringObjectConverter<MsSqlDatabaseBackupSettingsDc>))]
internal class MsSqlDatabaseBackupSettingsDc : AbstractObjectBackupSettingsDc
{
    /// <summary>
    /// The only constructor, so every instance needs an object name, which is stored in the
    /// inherited ObjectName.
    /// </summary>
    public MsSqlDatabaseBackupSettingsDc(string objectName)
    {
        ObjectName = objectName;
    }
}
