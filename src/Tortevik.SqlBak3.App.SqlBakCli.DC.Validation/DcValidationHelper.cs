/*
 * Holds the shared validation rules for the command-line job settings data objects, and reports
 * each problem as a JsonValidationResult tagged with the JSON path of the offending value. The
 * methods are iterators, so no check runs until the caller enumerates the result, and most checks
 * go on after an error so that every problem is reported in one pass. List properties are walked
 * by index to build paths such as name[0], and each element then validates itself. The engine and
 * storage-type checks use lists of unsupported enum values that are derived from the supported
 * ones.
 */
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.MaintenanceJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source;
using Tortevik.SqlBak3.Common;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Jobs.Ext;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils;
using Tortevik.Utils.Json;
using System.Text.RegularExpressions;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;

internal static class DcValidationHelper
{
  /// <summary>
  /// Filled in the static constructor, and SupportedArchiveEngines must be assigned before
  /// UnsupportedArchiveEngines, which is computed from it.
  /// </summary>
  private static readonly ArchiveEngineEnum[] SupportedArchiveEngines;
  private static readonly ArchiveEngineEnum[] UnsupportedArchiveEngines;
  private static readonly StorageTypeEnum[] SupportedStorageTypes;

  private static StorageTypeEnum[] _unsupportedStorageTypes;
  /// <summary>
  /// Built on first use as every StorageTypeEnum value not in SupportedStorageTypes, by which time
  /// the static constructor has set that array.
  /// </summary>
  private static StorageTypeEnum[] UnsupportedStorageTypes => _unsupportedStorageTypes ??= Enum.GetValues<StorageTypeEnum>().Where((StorageTypeEnum p) => !SupportedStorageTypes.Contains(p)).ToArray();

  public static IEnumerable<JsonValidationResult> ValidateCustomId(string value, params string[] paths)
  {
    // Regex.IsMatch throws on a null value, so callers must pass a string.
    if (!Regex.IsMatch(value, SettingsDefs.IdValueRegexPattern))
    {
      yield return JsonValidationHelper.InvalidValueD(value, DcStrings.ValidCustomId, paths);
    }
  }

  public static IEnumerable<JsonValidationResult> Validate<T>(IBackupJobSourceSettingsDc<T> value, string path) where T : AbstractObjectBackupSettingsDc
  {
    // Either list is enough on its own; the error is reported only when both are null or empty,
    // and the remaining checks still run.
    if (value.BackupItems.IsNullOrEmpty() && value.BackupItemTypes.IsNullOrEmpty())
    {
      string errorMessage = string.Format(DcStrings.ObjectsForBackupNotSpecified, value.BackupItems_JsonProperty, value.BackupItemTypes_JsonProperty);
      yield return new JsonValidationResult(errorMessage, new string[1]{ path });
    }
    if (value.BackupItems != null)
    {
      for (int i = 0; i < value.BackupItems.Length; i++)
      {
        string itemPath = JsonValidationHelper.CombineJsonPath(path, $"{value.BackupItems_JsonProperty}[{i:d}]");
        foreach (JsonValidationResult vr in value.BackupItems[i].Validate(itemPath))
          yield return vr;
      }
    }
    if (!value.BackupItemTypes.IsNullOrEmpty())
    {
      // The allowed object types depend on the source type; every other enum value counts as
      // invalid, so ValidateEnumValue gets that complement as its list of rejected values.
      SourceObjectTypeEnum[] validObjectTypes = value.SourceType.EnumerateObjectTypes().ToArrayIfNotArray();
      SourceObjectTypeEnum[] invalidObjectTypes = Enum.GetValues<SourceObjectTypeEnum>().Where((SourceObjectTypeEnum p) => !validObjectTypes.Contains(p)).ToArray();
      for (int i = 0; i < value.BackupItemTypes.Length; i++)
      {
        string itemPath = JsonValidationHelper.CombineJsonPath(path, $"{value.BackupItemTypes_JsonProperty}[{i:d}]");
        foreach (JsonValidationResult vr in JsonValidationHelper.ValidateEnumValue(value.BackupItemTypes[i], invalidObjectTypes, itemPath))
        {
          yield return vr;
        }
      }
    }
    if (!value.BeforeBackupStartedEventHandlers.IsNullOrEmpty())
    {
      IEnumerable<JsonValidationResult> vrs = DcValidationHelper.ValidateEventHandlers(value.BeforeBackupStartedEventHandlers, JobRunEventTypeEnum.BeforeBackupStarted, value.SourceType, path, value.BeforeBackupStartedEventHandlers_JsonProperty);
      foreach (JsonValidationResult vr in vrs)
      {
        yield return vr;
      }
    }
    if (!value.AfterBackupFinishedEventHandlers.IsNullOrEmpty())
    {
      IEnumerable<JsonValidationResult> vrs = DcValidationHelper.ValidateEventHandlers(value.AfterBackupFinishedEventHandlers, JobRunEventTypeEnum.AfterBackupFinished, value.SourceType, path, value.AfterBackupFinishedEventHandlers_JsonProperty);
      foreach (JsonValidationResult vr in vrs)
        yield return vr;
    }
    if (!value.AfterUploadsFinishedEventHandlers.IsNullOrEmpty())
    {
      // Unlike the two handler lists above, this path segment is the fixed text "after_uploads",
      // not a property taken from the value.
      IEnumerable<JsonValidationResult> vrs = DcValidationHelper.ValidateEventHandlers(value.AfterUploadsFinishedEventHandlers, JobRunEventTypeEnum.AfterUploadsFinished, value.SourceType, path, "after_uploads");
      foreach (JsonValidationResult vr in vrs)
        yield return vr;
    }
  }

  public static IEnumerable<JsonValidationResult> Validate<T>(IRestoreJobSourceSettingsDc<T> value, string path) where T : AbstractObjectRestoreSettingsDc
  {
    // Restore, unlike backup, needs an explicit item list, and when it is missing or empty there
    // is nothing to validate per item.
    if (value.RestoreItems.IsNullOrEmpty())
    {
      yield return JsonValidationHelper.RequiredValueNotSpecified(path, value.RestoreItems_JsonProperty);
    }
    else
    {
      for (int i = 0; i < value.RestoreItems.Length; i++)
      {
        string itemPath = JsonValidationHelper.CombineJsonPath(path, $"{value.RestoreItems_JsonProperty}[{i:d}]");
        foreach (JsonValidationResult vr in value.RestoreItems[i].Validate(itemPath))
          yield return vr;
      }
    }
    if (!value.BeforeRestoreStartedEventHandlers.IsNullOrEmpty())
    {
      IEnumerable<JsonValidationResult> vrs = DcValidationHelper.ValidateEventHandlers(value.BeforeRestoreStartedEventHandlers, JobRunEventTypeEnum.BeforeRestoreStarted, value.SourceType, path, value.BeforeRestoreStartedEventHandlers_JsonProperty);
      foreach (JsonValidationResult vr in vrs)
        yield return vr;
    }
    if (!value.AfterRestoreFinishedEventHandlers.IsNullOrEmpty())
    {
      IEnumerable<JsonValidationResult> vrs = DcValidationHelper.ValidateEventHandlers(value.AfterRestoreFinishedEventHandlers, JobRunEventTypeEnum.AfterRestoreFinished, value.SourceType, path, value.AfterRestoreFinishedEventHandlers_JsonProperty);
      foreach (JsonValidationResult vr in vrs)
        yield return vr;
    }
  }

  public static IEnumerable<JsonValidationResult> Validate(IMaintenanceJobSourceSettingsDc value, string path)
  {
    if (value.MaintenanceHandlers.IsNullOrEmpty())
    {
      yield return JsonValidationHelper.RequiredValueNotSpecified(path, "maintenance_handlers");
    }
    else
    {
      for (int i = 0; i < value.MaintenanceHandlers.Length; i++)
      {
        // The property name is fixed text here, so paths look like maintenance_handlers[0].
        string itemPath = JsonValidationHelper.CombineJsonPath(path, $"{"maintenance_handlers"}[{i:d}]");
        foreach (JsonValidationResult vr in value.MaintenanceHandlers[i].Validate(itemPath))
          yield return vr;
      }
    }
  }

  public static IEnumerable<JsonValidationResult> ValidateItems(IValidatableJson[]? items, string path, string propertyName)
  {
    // A null or empty array gives a single required-value error and stops, because there are no
    // elements to check.
    if (items.IsNullOrEmpty())
    {
      yield return JsonValidationHelper.RequiredValueNotSpecified(path, propertyName);
      yield break;
    }
    for (int i = 0; i < items.Length; i++)
    {
      foreach (JsonValidationResult vr in items[i].Validate(JsonValidationHelper.CombineJsonPath(path, $"{propertyName}[{i:d}]")))
        yield return vr;
    }
  }

  public static IEnumerable<JsonValidationResult> Validate(IBackupJobStorageSettingsDc value, string path)
  {
    if (!value.KeepSettings.IsNullOrEmpty())
    {
      // Groups entries by BackupKind and keeps the kinds that occur more than once, so three
      // entries of one kind give a single error on keep_settings itself, not one error for each
      // entry.
      BackupKindEnum[] duplicateValues = value.KeepSettings.GroupBy((StorageKeepSettingsDc p) => p.BackupKind).Where((IGrouping<BackupKindEnum, StorageKeepSettingsDc> p) => p.Count() > 1).Select<IGrouping<BackupKindEnum, StorageKeepSettingsDc>, BackupKindEnum>((IGrouping<BackupKindEnum, StorageKeepSettingsDc> p) => p.Key).ToArray();
      foreach (BackupKindEnum backupKind in duplicateValues)
      {
        yield return new JsonValidationResult(string.Format(DcStrings.DuplicateKeepSettings, backupKind.GetDisplayName()), new string[1]{ JsonValidationHelper.CombineJsonPath(path, "keep_settings") });
      }
      // Each entry is still validated on its own even when duplicates were found.
      for (int i = 0; i < value.KeepSettings.Length; i++)
      {
        string itemPath = JsonValidationHelper.CombineJsonPath(path, $"{"keep_settings"}[{i:d}]");
        foreach (JsonValidationResult vr in value.KeepSettings[i].Validate(itemPath))
          yield return vr;
      }
    }
  }

  /// <summary>
  /// Sets the engine and storage lists; the unsupported engines are every ArchiveEngineEnum value
  /// except DotNetZip.
  /// </summary>
  static DcValidationHelper()
  {
    SupportedArchiveEngines = new ArchiveEngineEnum[1] { ArchiveEngineEnum.DotNetZip };
    UnsupportedArchiveEngines = Enum.GetValues<ArchiveEngineEnum>().Where((ArchiveEngineEnum p) => !SupportedArchiveEngines.Contains(p)).ToArray();
    SupportedStorageTypes = new StorageTypeEnum[4]
    {
      StorageTypeEnum.Folder,
      StorageTypeEnum.Ftp,
      StorageTypeEnum.Sftp,
      StorageTypeEnum.BackblazeB2
    };
  }

  public static IEnumerable<JsonValidationResult> ValidateArchivePassword(string value, params string[] paths)
  {
    // Case-insensitive, so letters, digits, space and the listed punctuation are accepted, up to
    // 127 characters; an empty password matches, and any other character, such as a tab or a
    // non-ASCII letter, is rejected.
    if (!Regex.IsMatch(value, "^[a-z0-9~`!@#$%^&*(){}_\\-+=\\[\\]|\\\\:;\"'<>,.?/ ]{0,127}$", RegexOptions.IgnoreCase | RegexOptions.Singleline))
    {
      yield return new JsonValidationResult(DcStrings.InvalidArchivePassword, paths);
    }
  }

  /// <summary>
  /// Rejects any engine found in UnsupportedArchiveEngines.
  /// </summary>
  public static IEnumerable<JsonValidationResult> ValidateArchiveEngine(ArchiveEngineEnum value, params string[] paths) => JsonValidationHelper.ValidateEnumValue(value, UnsupportedArchiveEngines, paths);

  /// <summary>
  /// Rejects any storage type other than Folder, Ftp, Sftp and BackblazeB2.
  /// </summary>
  public static IEnumerable<JsonValidationResult> ValidateStorageType(StorageTypeEnum value, params string[] paths) => JsonValidationHelper.ValidateEnumValue(value, UnsupportedStorageTypes, paths);

  public static IEnumerable<JsonValidationResult> ValidateEventHandlers(AbstractEventHandlerSettingsDc[] value, JobRunEventTypeEnum eventType, SourceTypeEnum? sourceType, string path, string propertyName)
  {
    // A handler type must be allowed both for the event and for the source; the event is checked
    // first, so a type that fails both checks gets only the event error.
    EventHandlerTypeEnum[] allowedHandlerTypesForEvent = eventType.EnumerateEventHandlerTypes().ToArray();
    // Stays null when no source type is given, and then the source check is skipped.
    EventHandlerTypeEnum[] allowedHandlerTypesForSource = sourceType?.EnumerateEventHandlerTypes().ToArray();
    // The joined lists of supported types are built only when the first error needs them, and
    // later errors reuse the same text.
    string supportedTypesForEvent = null;
    string supportedTypesForSource = null;
    for (int i = 0; i < value.Length; i++)
    {
      string itemPath = JsonValidationHelper.CombineJsonPath(path, $"{propertyName}[{i:d}]");
      if (!allowedHandlerTypesForEvent.Contains<EventHandlerTypeEnum>(value[i].EventHandlerType))
      {
        if (supportedTypesForEvent == null)
          supportedTypesForEvent = string.Join(", ", allowedHandlerTypesForEvent.Select((EventHandlerTypeEnum p) => "\"" + p.GetName() + "\""));
        // The message lists the allowed types, each in quotes and separated by commas, for example
        // "A", "B".
        string errorMessage = $"Unsupported event handler type \"{value[i].EventHandlerType.GetName()}\" for event \"{eventType.GetName()}\".\r\nSupported type(s): {supportedTypesForEvent}.";
        yield return new JsonValidationResult(errorMessage, new string[1]{ itemPath });
      }
      else if (allowedHandlerTypesForSource != null && !allowedHandlerTypesForSource.Contains<EventHandlerTypeEnum>(value[i].EventHandlerType))
      {
        if (supportedTypesForSource == null)
          supportedTypesForSource = string.Join(", ", allowedHandlerTypesForSource.Select((EventHandlerTypeEnum p) => "\"" + p.GetName() + "\""));
        // Reached only when the type passed the event check, so this error concerns the source
        // alone.
        string errorMessage = $"Unsupported event handler type \"{value[i].EventHandlerType.GetName()}\" for source \"{sourceType.GetName()}\".\r\nSupported type(s): {supportedTypesForSource}.";
        yield return new JsonValidationResult(errorMessage, new string[1]{ itemPath });
      }
      else
      {
        // A handler's own settings are validated only after its type passed both checks, so a
        // wrong type does not also produce errors about its fields.
        foreach (JsonValidationResult vr in value[i].Validate(itemPath))
        {
          yield return vr;
        }
      }
    }
  }
}
