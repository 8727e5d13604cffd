/*
 * Converts a backup job's compression settings data object into the settings interface the backup
 * job uses, and substitutes a new default data object when null is passed. Only the DotNetZip
 * engine produces settings; it copies the enabled flag, level and password, and always sets
 * Deflate compression and WinZip AES-256 encryption.
 */
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.Job.Archive.Settings.Common;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Archive.DotNetZip;
using Tortevik.SqlBak3.App.Job.Archive.Settings.DotNetZip;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils;

internal static class ICompressionSettingsExtension
{
  public static IBackupJobCompressionSettings FromDc(this BackupJobCompressionSettingsDc value) => (value ?? new BackupJobCompressionSettingsDc()).FromDcImpl();

  private static IBackupJobCompressionSettings FromDcImpl(this BackupJobCompressionSettingsDc value)
  {
    switch (value.ArchiveEngine)
    {
      case ArchiveEngineEnum.DotNetZip:
        // MaxVolumeSizeMB is in megabytes and is multiplied by 1048576 (1024 × 1024) to get bytes,
        // so 50 becomes 52428800; null stays null.
        return new BackupJobDotNetZipCompressionSettings()
        {
          IsEnabled = value.IsEnabled,
          MaxVolumeSize = value.MaxVolumeSizeMB.HasValue ? new long?((long) value.MaxVolumeSizeMB.GetValueOrDefault() * 1048576) : new long?(),
          CompressionLevel = value.CompressionLevel,
          Password = value.Password,
          CompressionMethod = new ZipCompressionMethodEnum?(ZipCompressionMethodEnum.Deflate),
          EncryptionAlgorithm = new ZipEncryptionAlgorithmEnum?(ZipEncryptionAlgorithmEnum.WinZipAes256)
        };
      default:
        // Any other engine value fails here, so this conversion accepts only engines handled by a
        // case above.
        throw new InvalidOperationException($"Unsupported archive engine \"{value.ArchiveEngine}\".");
    }
  }
}
