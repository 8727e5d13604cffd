/*
 * Base for backup compression settings: each derived class fixes its archive engine through the
 * constructor, and the shared options are set once through init accessors.
 */
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;

namespace Tortevik.SqlBak3.App.Job.Archive.Settings.Common;

public abstract class AbstractBackupJobComressionSettings : IBackupJobCompressionSettings {
  /// <summary>
  /// Protected, so only a derived class chooses the engine, and ArchiveEngine cannot change
  /// afterwards.
  /// </summary>
  protected AbstractBackupJobComressionSettings(ArchiveEngineEnum archiveEngine) {
    ArchiveEngine = archiveEngine;
  }
  
  public ArchiveEngineEnum ArchiveEngine { get; }
  public bool IsEnabled { get; init; }
  public CompressionLevelEnum CompressionLevel { get; init; }
  public string? Password { get; init; }
  public long? MaxVolumeSize { get; init; }
}
