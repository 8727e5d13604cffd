using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MySql;

/// <summary>
/// Class holds mysql restore settings for a job.
/// </summary>
internal class MySqlDatabaseRestoreSettingsDc : AbstractObjectRestoreSettingsDc {}
