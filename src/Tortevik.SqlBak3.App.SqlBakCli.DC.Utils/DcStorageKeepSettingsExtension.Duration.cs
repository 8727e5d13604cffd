using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils
{
  internal static partial class IStorageKeepSettingsExtension
  {
    /// <summary>
    /// The keep duration; <see cref="TimeSpan.MaxValue"/> (keep all) when none is given.
    /// </summary>
    private static TimeSpan? GetDuration(StorageKeepSettingsDc value)
      => value.Days == null && value.Hours == null ? TimeSpan.MaxValue : TimeSpan.FromDays(value.Days ?? 0) + TimeSpan.FromHours(value.Hours ?? 0);
  }
}
