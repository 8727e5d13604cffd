/*
 * Maps PgSql app settings between their JSON contract and IPgSqlAppSettings, copying only
 * BackupFolder; given null, FromDc reads from a fresh default contract.
 */
using Tortevik.SqlBak3.App.Source.PgSql;
using Tortevik.SqlBak3.App.SqlBakCli.DC.App;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils
{
  internal static class IPgSqlAppSettingsExtension
  {
    public static IPgSqlAppSettings FromDc(this PgSqlAppSettingsDc value) => new PgSqlAppSettings
    {
      BackupFolder = (value ?? new()).BackupFolder
    };

    public static PgSqlAppSettingsDc ToDc(this IPgSqlAppSettings value) => new PgSqlAppSettingsDc
    {
      BackupFolder = value.BackupFolder
    };

    private class PgSqlAppSettings : IPgSqlAppSettings
    {
      public string BackupFolder { get; init; }
    }
  }
}
