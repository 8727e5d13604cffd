/*
 * Converts keep settings from their JSON form into a StorageKeepSettings whose Duration comes from
 * GetDuration and whose Amount is always null.
 */
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Storage.Settings.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils
{
  internal static partial class IStorageKeepSettingsExtension
  {
    public static IStorageKeepSettings FromDc(this StorageKeepSettingsDc value) => new StorageKeepSettings
    {
      Duration = GetDuration(value),
      Amount = null
    };
  }
}
