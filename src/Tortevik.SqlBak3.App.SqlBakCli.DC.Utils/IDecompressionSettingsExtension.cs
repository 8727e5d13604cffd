/*
 * Converts restore decompression settings data into a RestoreJobDecompressionSettings by copying
 * the preferred engine and the password. A null argument is replaced by a new default data object,
 * so the result is never built from null.
 */
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.App.Job.Archive.Settings.Common;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils;

internal static class IDecompressionSettingsExtension
{
  public static IRestoreJobDecompressionSettings FromDc(this RestoreJobDecompressionSettingsDc value) => (value ?? new RestoreJobDecompressionSettingsDc()).FromDcImpl();

  private static IRestoreJobDecompressionSettings FromDcImpl(this RestoreJobDecompressionSettingsDc value) => new RestoreJobDecompressionSettings()
    {
      PreferredArchiveEngine = value.PreferredArchiveEngine,
      Password = value.Password
    };
}
