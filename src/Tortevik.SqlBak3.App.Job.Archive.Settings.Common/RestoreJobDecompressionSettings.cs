/*
 * Holds restore-time decompression options: a preferred engine, an optional password and a list of
 * per-engine settings, which the interface sees only as a sequence.
 */
using System.Collections.Generic;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;

namespace Tortevik.SqlBak3.App.Job.Archive.Settings.Common;

public sealed class RestoreJobDecompressionSettings : IRestoreJobDecompressionSettings {
  /// <summary>
  /// Creating the list here keeps EngineSpecificDecompressionSettings non-null even when nothing is
  /// added.
  /// </summary>
  public RestoreJobDecompressionSettings() {
    EngineSpecificDecompressionSettings = new();
  }

  public ArchiveEngineEnum PreferredArchiveEngine { get; init; }
  public string? Password { get; init; }
  public List<AbstractArchiveEngineDecompressionSettings> EngineSpecificDecompressionSettings { get; }

  /// <summary>
  /// Explicit interface member returns the same list, so interface callers can enumerate it but not
  /// add without casting.
  /// </summary>
  IEnumerable<AbstractArchiveEngineDecompressionSettings> IRestoreJobDecompressionSettings.EngineSpecificDecompressionSettings => EngineSpecificDecompressionSettings;
}
