/*
 * Backup compression settings for the DotNetZip engine; two nullable zip-specific options are
 * added to the shared ones.
 */
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Archive.DotNetZip;
using Tortevik.SqlBak3.App.Job.Archive.Settings.Common;

namespace Tortevik.SqlBak3.App.Job.Archive.Settings.DotNetZip;

public sealed class BackupJobDotNetZipCompressionSettings : AbstractBackupJobComressionSettings {
  /// <summary>
  /// Passing DotNetZip here makes ArchiveEngine always report that engine for this type.
  /// </summary>
  public BackupJobDotNetZipCompressionSettings():
    base(ArchiveEngineEnum.DotNetZip) {
  }
  
  public ZipEncryptionAlgorithmEnum? EncryptionAlgorithm { get; init; }
  public ZipCompressionMethodEnum? CompressionMethod { get; init; }
}
