using System;
using System.Collections.Generic;
using System.Linq;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.EventHandler;
using Tortevik.SqlBak3.App.Job.Common.MaintenanceJob;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;
using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.App.Job.Source.Settings.MsSql;
using Tortevik.SqlBak3.App.Job.Source.Settings.MySql;
using Tortevik.SqlBak3.App.Job.Source.Settings.PgSql;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.MaintenanceJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MsSql;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MySql;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.PgSql;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.MsSql;
using Tortevik.SqlBak3.Common.Source.MySql;
using Tortevik.SqlBak3.Common.Source.PgSql;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils;

/// <summary>
/// Turns deserialized source settings into job settings. Each FromDc picks the converter by the
/// concrete DC type, and a type it does not list throws DevException.
/// </summary>
internal static class IJobSourceSettingsExtension
{
  public static AbstractBackupJobSourceSettings FromDc(
    this IBackupJobSourceSettingsDc dc)
  {
    // Only these three backup DC types are known; adding a source type needs a branch here as well
    // as in the restore and maintenance overloads.
    return dc is BackupJobMsSqlSettingsDc jobSourceSettingsDc1
      ? MsSql.FromDc(jobSourceSettingsDc1)
      : dc is BackupJobMySqlSettingsDc jobSourceSettingsDc2
        ? MySql.FromDc(jobSourceSettingsDc2)
        : dc is BackupJobPgSqlSettingsDc jobSourceSettingsDc3
          ? PgSql.FromDc(jobSourceSettingsDc3)
          : throw new DevException(
            $"Can't cast {"IBackupJobSourceSettingsDc"} to {"AbstractBackupJobSourceSettings"}. Source type: {dc.SourceType}.");
  }

  /// <summary>
  /// Same dispatch for restore sources; an unlisted type throws DevException naming its SourceType.
  /// </summary>
  public static AbstractRestoreJobSourceSettings FromDc(
    this IRestoreJobSourceSettingsDc dc)
  {
    return dc is RestoreJobMsSqlSettingsDc jobSourceSettingsDc1
      ? MsSql.FromDc(jobSourceSettingsDc1)
      : dc is RestoreJobMySqlSettingsDc jobSourceSettingsDc2
        ? MySql.FromDc(jobSourceSettingsDc2)
        : dc is RestoreJobPgSqlSettingsDc jobSourceSettingsDc3
          ? PgSql.FromDc(jobSourceSettingsDc3)
          : throw new DevException(
            $"Can't cast {"IRestoreJobSourceSettingsDc"} to {"AbstractRestoreJobSourceSettings"}. Source type: {dc.SourceType}.");
  }

  /// <summary>
  /// Same dispatch for maintenance sources.
  /// </summary>
  public static AbstractMaintenanceJobSourceSettings FromDc(
    this IMaintenanceJobSourceSettingsDc dc)
  {
    return dc is MaintenanceJobMsSqlSettingsDc jobSourceSettingsDc1
      ? MsSql.FromDc(jobSourceSettingsDc1)
      : dc is MaintenanceJobMySqlSettingsDc jobSourceSettingsDc2
        ? MySql.FromDc(jobSourceSettingsDc2)
        : dc is MaintenanceJobPgSqlSettingsDc jobSourceSettingsDc3
          ? PgSql.FromDc(jobSourceSettingsDc3)
          : throw new DevException(
            $"Can't cast {"IMaintenanceJobSourceSettingsDc"} to {"AbstractMaintenanceJobSourceSettings"}. Source type: {dc.SourceType}.");
  }

  /// <summary>
  /// Lazy iterator: a null or empty list yields nothing, and handler order is kept. A null script
  /// text or an unknown handler type throws only when the result is enumerated, which here is the
  /// caller's ToArrayIfNotArray.
  /// </summary>
  public static IEnumerable<IMaintenanceHandlerSettings> GetMaintenanceHandlers(
    IMaintenanceJobSourceSettingsDc jobSourceSettingsDc)
  {
    if (!jobSourceSettingsDc.MaintenanceHandlers.IsNullOrEmpty())
    {
      AbstractMaintenanceHandlerSettingsDc[] maintenanceHandlers =
        jobSourceSettingsDc.MaintenanceHandlers;
      for (int index = 0; index < maintenanceHandlers.Length; ++index)
      {
        AbstractMaintenanceHandlerSettingsDc handlerSettingsDc =
          maintenanceHandlers[index];
        // Shell-script handlers carry no Timeout; only source-script handlers copy it.
        if (handlerSettingsDc
          is ShellScriptMaintenanceHandlerSettingsDc
          handlerSettingsDc1)
          yield return new ShellScriptMaintenanceHandlerSettings
          {
            ContinueOnError = handlerSettingsDc1.ContinueOnError,
            Text = handlerSettingsDc1.Text ??
                   throw new DevException("Script text is null.")
          };
        else if (handlerSettingsDc
                 is SourceScriptMaintenanceHandlerSettingsDc
                 handlerSettingsDc2)
          yield return new SourceScriptMaintenanceHandlerSettings()
          {
            ContinueOnError = handlerSettingsDc2.ContinueOnError,
            Timeout = handlerSettingsDc2.Timeout,
            Text = handlerSettingsDc2.Text ??
                   throw new DevException("Script text is null.")
          };
        else
          throw new DevException(
            $"Unsupported event handler type \"{handlerSettingsDc.GetType()}\".");
      }
    }
  }

  /// <summary>
  /// The five methods share one pattern: null or empty input yields nothing, order is kept, and
  /// errors surface on enumeration. Only the target settings types differ.
  /// </summary>
  private static class Events
  {
    /// <summary>
    /// Maps shell and source script handlers to their before-backup settings; any other handler
    /// type throws DevException.
    /// </summary>
    public static IEnumerable<IBeforeBackupStartedEventHandlerSettings>
      GetBeforeBackupStartedEventHandlers(
        IBackupJobSourceSettingsDc jobSourceSettingsDc)
    {
      if (!jobSourceSettingsDc.BeforeBackupStartedEventHandlers
        .IsNullOrEmpty())
      {
        AbstractEventHandlerSettingsDc[] handlerSettingsDcs =
          jobSourceSettingsDc.BeforeBackupStartedEventHandlers;
        for (
          int index = 0;
          index < handlerSettingsDcs.Length;
          ++index)
        {
          AbstractEventHandlerSettingsDc handlerSettingsDc =
            handlerSettingsDcs[index];
          if (handlerSettingsDc is ShellScriptEventHandlerSettingsDc
            handlerSettingsDc1)
            yield return new ShellScriptBeforeBackupStartedEventHandlerSettings
            {
              ContinueOnError = handlerSettingsDc1.ContinueOnError,
              Text = handlerSettingsDc1.Text ??
                     throw new DevException("Script text is null.")
            };
          else if (handlerSettingsDc
                   is SourceScriptEventHandlerSettingsDc handlerSettingsDc2)
            yield return new SourceScriptBeforeBackupStartedEventHandlerSettings
            {
              ContinueOnError = handlerSettingsDc2.ContinueOnError,
              Timeout = handlerSettingsDc2.Timeout,
              Text = handlerSettingsDc2.Text ??
                     throw new DevException("Script text is null.")
            };
          else
            throw new DevException(
              $"Unsupported event handler type \"{handlerSettingsDc.GetType()}\".");
        }
      }
    }

    /// <summary>
    /// As above, for the handlers run after each database backup finishes.
    /// </summary>
    public static IEnumerable<IAfterBackupFinishedEventHandlerSettings>
      GetAfterBackupFinishedEventHandlers(
        IBackupJobSourceSettingsDc jobSourceSettingsDc)
    {
      if (!jobSourceSettingsDc.AfterBackupFinishedEventHandlers
        .IsNullOrEmpty())
      {
        AbstractEventHandlerSettingsDc[] handlerSettingsDcs =
          jobSourceSettingsDc.AfterBackupFinishedEventHandlers;
        for (
          int index = 0;
          index < handlerSettingsDcs.Length;
          ++index)
        {
          AbstractEventHandlerSettingsDc handlerSettingsDc =
            handlerSettingsDcs[index];
          if (handlerSettingsDc
            is ShellScriptEventHandlerSettingsDc handlerSettingsDc1)
            yield return new ShellScriptAfterBackupFinishedEventHandlerSettings
            {
              ContinueOnError = handlerSettingsDc1.ContinueOnError,
              Text = handlerSettingsDc1.Text ??
                     throw new DevException("Script text is null.")
            };
          else if (handlerSettingsDc
                   is SourceScriptEventHandlerSettingsDc handlerSettingsDc2)
            yield return new SourceScriptAfterBackupFinishedEventHandlerSettings()
            {
              ContinueOnError = handlerSettingsDc2.ContinueOnError,
              Timeout = handlerSettingsDc2.Timeout,
              Text = handlerSettingsDc2.Text ??
                     throw new DevException("Script text is null.")
            };
          else
            throw new DevException(
              $"Unsupported event handler type \"{handlerSettingsDc.GetType()}\".");
        }
      }
    }

    /// <summary>
    /// As above, for the after_uploads handlers.
    /// </summary>
    public static IEnumerable<IAfterUploadsFinishedEventHandlerSettings>
      GetAfterUploadsFinishedEventHandlers(
        IBackupJobSourceSettingsDc jobSourceSettingsDc)
    {
      if (!jobSourceSettingsDc.AfterUploadsFinishedEventHandlers
        .IsNullOrEmpty())
      {
        AbstractEventHandlerSettingsDc[] handlerSettingsDcs =
          jobSourceSettingsDc.AfterUploadsFinishedEventHandlers;
        for (
          int index = 0;
          index < handlerSettingsDcs.Length;
          ++index)
        {
          AbstractEventHandlerSettingsDc handlerSettingsDc =
            handlerSettingsDcs[index];
          if (handlerSettingsDc is ShellScriptEventHandlerSettingsDc
            handlerSettingsDc1)
            yield return new ShellScriptAfterUploadsFinishedEventHandlerSettings
            {
              ContinueOnError = handlerSettingsDc1.ContinueOnError,
              Text = handlerSettingsDc1.Text ??
                     throw new DevException("Script text is null.")
            };
          else if (handlerSettingsDc
                   is SourceScriptEventHandlerSettingsDc handlerSettingsDc2)
            yield return new SourceScriptAfterUploadsFinishedEventHandlerSettings
            {
              ContinueOnError = handlerSettingsDc2.ContinueOnError,
              Timeout = handlerSettingsDc2.Timeout,
              Text = handlerSettingsDc2.Text ??
                     throw new DevException("Script text is null.")
            };
          else
            throw new DevException(
              $"Unsupported event handler type \"{handlerSettingsDc.GetType()}\".");
        }
      }
    }

    /// <summary>
    /// As above, for the handlers run before a database restore.
    /// </summary>
    public static IEnumerable<IBeforeRestoreStartedEventHandlerSettings>
      GetBeforeRestoreStartedEventHandlers(
        IRestoreJobSourceSettingsDc jobSourceSettingsDc)
    {
      if (!jobSourceSettingsDc.BeforeRestoreStartedEventHandlers.IsNullOrEmpty())
      {
        AbstractEventHandlerSettingsDc[] handlerSettingsDcs =
          jobSourceSettingsDc.BeforeRestoreStartedEventHandlers;
        for (
          int index = 0;
          index < handlerSettingsDcs.Length;
          ++index)
        {
          AbstractEventHandlerSettingsDc handlerSettingsDc =
            handlerSettingsDcs[index];
          if (handlerSettingsDc is ShellScriptEventHandlerSettingsDc
            handlerSettingsDc1)
            yield return new ShellScriptBeforeRestoreStartedEventHandlerSettings
            {
              ContinueOnError = handlerSettingsDc1.ContinueOnError,
              Text = handlerSettingsDc1.Text ??
                     throw new DevException("Script text is null.")
            };
          else if (handlerSettingsDc
                   is SourceScriptEventHandlerSettingsDc handlerSettingsDc2)
            yield return new SourceScriptBeforeRestoreStartedEventHandlerSettings
            {
              ContinueOnError = handlerSettingsDc2.ContinueOnError,
              Timeout = handlerSettingsDc2.Timeout,
              Text = handlerSettingsDc2.Text ??
                     throw new DevException("Script text is null.")
            };
          else
            throw new DevException(
              $"Unsupported event handler type \"{handlerSettingsDc.GetType()}\".");
        }
      }
    }

    /// <summary>
    /// As above, for the handlers run after a database restore.
    /// </summary>
    public static IEnumerable<IAfterRestoreFinishedEventHandlerSettings>
      GetAfterRestoreFinishedEventHandlers(
        IRestoreJobSourceSettingsDc jobSourceSettingsDc)
    {
      if (!jobSourceSettingsDc.AfterRestoreFinishedEventHandlers.IsNullOrEmpty())
      {
        AbstractEventHandlerSettingsDc[] handlerSettingsDcs =
          jobSourceSettingsDc.AfterRestoreFinishedEventHandlers;
        for (
          int index = 0;
          index < handlerSettingsDcs.Length;
          ++index)
        {
          AbstractEventHandlerSettingsDc handlerSettingsDc =
            handlerSettingsDcs[index];
          if (handlerSettingsDc is ShellScriptEventHandlerSettingsDc
            handlerSettingsDc1)
            yield return new ShellScriptAfterRestoreFinishedEventHandlerSettings
            {
              ContinueOnError = handlerSettingsDc1.ContinueOnError,
              Text = handlerSettingsDc1.Text ??
                     throw new DevException("Script text is null.")
            };
          else if (handlerSettingsDc
                   is SourceScriptEventHandlerSettingsDc handlerSettingsDc2)
            yield return new SourceScriptAfterRestoreFinishedEventHandlerSettings()
            {
              ContinueOnError = handlerSettingsDc2.ContinueOnError,
              Timeout = handlerSettingsDc2.Timeout,
              Text = handlerSettingsDc2.Text ??
                     throw new DevException("Script text is null.")
            };
          else
            throw new DevException(
              $"Unsupported event handler type \"{handlerSettingsDc.GetType()}\".");
        }
      }
    }
  }

  /// <summary>
  /// Converters for SQL Server sources. Every nested list is copied into an array here, so any
  /// conversion error is thrown during FromDc, not later.
  /// </summary>
  private static class MsSql
  {
    public static BackupJobMsSqlSettings FromDc(
      BackupJobMsSqlSettingsDc msSqlSettingsDc)
    {
      // SourceId falls back to the SourceType name only when the id is null, so two sources of one
      // type without ids get the same SourceId. UniqueId goes through NotNullOrWhiteSpace with
      // that same fallback. UseServerSideCompression maps true to Enabled, false to Disabled and
      // null to ServerDefault. CopyOnly is always false. A null thread count becomes 1, and null
      // checksum or verify flags become false.
      return new BackupJobMsSqlSettings
      {
        SourceId =
          msSqlSettingsDc.SourceId ?? msSqlSettingsDc.SourceType.ToString(),
        UniqueId = msSqlSettingsDc.SourceId.NotNullOrWhiteSpace(
          msSqlSettingsDc.SourceType.ToString()),
        CustomName = msSqlSettingsDc.CustomName,
        CommonSettings = MsSql.ToCommonSettings(
          (AbstractMsSqlSettingsDc)msSqlSettingsDc),
        BackupFolder = msSqlSettingsDc.BackupFolder,
        ServerSideCompression
          = msSqlSettingsDc.UseServerSideCompression.HasValue
            ? msSqlSettingsDc.UseServerSideCompression.Value
              ? MsSqlServerSideCompressionEnum.Enabled
              : MsSqlServerSideCompressionEnum.Disabled
            : MsSqlServerSideCompressionEnum.ServerDefault,
        CopyOnly = false,
        BackupThreadsCount = msSqlSettingsDc.BackupThreadsCount.GetValueOrDefault(1),
        EnableChecksum = msSqlSettingsDc.EnableChecksum.GetValueOrDefault(),
        VerifyAfterBackup = msSqlSettingsDc.VerifyAfterBackup.GetValueOrDefault(),
        ObjectTypes 
          = msSqlSettingsDc.BackupItemTypes?.ToArrayIfNotArray(),
        ObjectBackupSettings = MsSql
          .ToObjectBackupSettings(msSqlSettingsDc)
          .ToArrayIfNotArray(),
        BeforeBackupStartedEventHandlers = IJobSourceSettingsExtension.Events
          .GetBeforeBackupStartedEventHandlers(msSqlSettingsDc)
          .ToArrayIfNotArray(),
        AfterBackupFinishedEventHandlers = IJobSourceSettingsExtension.Events
          .GetAfterBackupFinishedEventHandlers(msSqlSettingsDc)
          .ToArrayIfNotArray(),
        AfterUploadsFinishedEventHandlers = IJobSourceSettingsExtension.Events
          .GetAfterUploadsFinishedEventHandlers(msSqlSettingsDc)
          .ToArrayIfNotArray()
      };
    }

    /// <summary>
    /// RestoreItems is required here and so is DataSource (through ToCommonSettings); either one
    /// missing throws NullReferenceException.
    /// </summary>
    public static RestoreJobMsSqlSettings FromDc(
      RestoreJobMsSqlSettingsDc msSqlSettingsDc)
    {
      return new RestoreJobMsSqlSettings
      {
        SourceId =
          msSqlSettingsDc.SourceId ??
          msSqlSettingsDc.SourceType.ToString(),
        BackupsSourceId = msSqlSettingsDc.BackupsSourceId,
        UniqueId = msSqlSettingsDc.SourceId.NotNullOrWhiteSpace(
          msSqlSettingsDc.SourceType.ToString()),
        CustomName = msSqlSettingsDc.CustomName,
        CloseConnections = msSqlSettingsDc.CloseConnections,
        CommonSettings = MsSql.ToCommonSettings(
          (AbstractMsSqlSettingsDc)msSqlSettingsDc),
        ObjectRestoreSettings = MsSql.ToObjectRestoreSettings(msSqlSettingsDc),
        RestoreFolder = msSqlSettingsDc.RestoreFolder
        , BeforeRestoreStartedEventHandlers = IJobSourceSettingsExtension.Events
          .GetBeforeRestoreStartedEventHandlers(msSqlSettingsDc)
          .ToArrayIfNotArray()
        , AfterRestoreFinishedEventHandlers = IJobSourceSettingsExtension.Events
          .GetAfterRestoreFinishedEventHandlers(msSqlSettingsDc)
          .ToArrayIfNotArray()
      };
    }

    /// <summary>
    /// Only the common connection settings and the maintenance handlers are carried over.
    /// </summary>
    public static MaintenanceJobMsSqlSettings FromDc(
      MaintenanceJobMsSqlSettingsDc msSqlSettingsDc)
    {
      return new MaintenanceJobMsSqlSettings
      {
        SourceId = msSqlSettingsDc.SourceId ?? msSqlSettingsDc.SourceType.ToString(),
        UniqueId = msSqlSettingsDc.SourceId.NotNullOrWhiteSpace(
          msSqlSettingsDc.SourceType.ToString()),
        CustomName = msSqlSettingsDc.CustomName,
        CommonSettings = MsSql.ToCommonSettings(
          (AbstractMsSqlSettingsDc)msSqlSettingsDc),
        MaintenanceHandlers 
        = IJobSourceSettingsExtension.GetMaintenanceHandlers(msSqlSettingsDc)
          .ToArrayIfNotArray()
      };
    }

    /// <summary>
    /// DataSource is the only required field and throws when null. Credentials and timeouts are
    /// copied unchanged.
    /// </summary>
    private static MsSqlCommonSettings ToCommonSettings(
      AbstractMsSqlSettingsDc value)
    {
      return new MsSqlCommonSettings
      {
        DataSource = value.DataSource ??
                     throw new NullReferenceException(
                       "DataSource is null."),
        UserName = value.UserName,
        UserPassword = value.UserPassword,
        IsIntegratedSecurity = value.IsIntegratedSecurity,
        TrustServerCertificate = value.TrustServerCertificate,
        ConnectionEncrypt = value.ConnectionEncrypt,
        ConnectTimeout = value.ConnectTimeout
        , CommandTimeout = value.CommandTimeout
      };
    }

    /// <summary>
    /// The query is run at once by ToArray, so a missing name throws while this method runs, not
    /// later.
    /// </summary>
    private static MsSqlDatabaseRestoreSettings[] ToObjectRestoreSettings(
      RestoreJobMsSqlSettingsDc value)
    {
      return
      (
        from p in value.RestoreItems ??
                  throw new NullReferenceException(
                    "RestoreItems is null.")
        select new MsSqlDatabaseRestoreSettings
        {
          // Both names are required for each item. A null DbFiles gives null DatabaseFileSettings,
          // not an empty array, but each file that is listed needs both its logical and physical
          // name.
          SourceName = p.SourceObjectName ??
                       throw new NullReferenceException(
                         "SourceObjectName is null."),
          TargetName = p.TargetObjectName ??
                       throw new NullReferenceException(
                         "TargetObjectName is null."),
          DatabaseFileSettings = p.DbFiles?.Select(f =>
              new MsSqlDatabaseFileSettings
              {
                LogicalName = f.LogicalName ??
                              throw new NullReferenceException(
                                "LogicalName is null."),
                PhysicalName = f.PhysicalName ??
                               throw new NullReferenceException(
                                 "PhysicalName is null.")
              })
            .ToArray()
        }).ToArray();
    }

    /// <summary>
    /// A null BackupItems becomes an empty array, never null. Each listed item needs ObjectName.
    /// </summary>
    private static MsSqlDatabaseBackupSettings[] ToObjectBackupSettings(
      BackupJobMsSqlSettingsDc value)
    {
      return
        value.BackupItems
          ?.Select(p => new MsSqlDatabaseBackupSettings()
          {
            Name = p.ObjectName ??
                   throw new NullReferenceException(
                     "ObjectName is null.")
          })
          .ToArray() ??
        Array.Empty<MsSqlDatabaseBackupSettings>();
    }
  }

  /// <summary>
  /// Converters for MySQL sources.
  /// </summary>
  private static class MySql
  {
    public static BackupJobMySqlSettings FromDc(
      BackupJobMySqlSettingsDc mySqlSettingsDc)
    {
      // The nullable option flags and BackupItemTypes are passed through as they are, nulls
      // included, so defaults for missing values are decided downstream.
      return new BackupJobMySqlSettings
      {
        SourceId =
          mySqlSettingsDc.SourceId ?? mySqlSettingsDc.SourceType.ToString(),
        UniqueId = mySqlSettingsDc.SourceId.NotNullOrWhiteSpace(
          mySqlSettingsDc.SourceType.ToString()),
        CustomName = mySqlSettingsDc.CustomName,
        ObjectBackupSettings = MySql
          .ToObjectBackupSettings(mySqlSettingsDc),
        ObjectTypes = mySqlSettingsDc.BackupItemTypes,
        CommonSettings = MySql.ToCommonSettings(mySqlSettingsDc),
        BackupFolder = mySqlSettingsDc.BackupFolder,
        IncludeColumnStatistics = mySqlSettingsDc.IncludeColumnStatistics,
        IncludeEvents = mySqlSettingsDc.IncludeEvents,
        WriteHexAsBlob = mySqlSettingsDc.WriteHexAsBlob,
        LockTables = mySqlSettingsDc.LockTables,
        UseSingleTransaction = mySqlSettingsDc.UseSingleTransaction,
        DefaultCharacterSet = mySqlSettingsDc.DefaultCharacterSet,
        BeforeBackupStartedEventHandlers = IJobSourceSettingsExtension.Events
          .GetBeforeBackupStartedEventHandlers(mySqlSettingsDc).ToArrayIfNotArray(),
        AfterBackupFinishedEventHandlers = IJobSourceSettingsExtension.Events
          .GetAfterBackupFinishedEventHandlers(mySqlSettingsDc).ToArrayIfNotArray(),
        AfterUploadsFinishedEventHandlers = IJobSourceSettingsExtension.Events
          .GetAfterUploadsFinishedEventHandlers(mySqlSettingsDc).ToArrayIfNotArray()
      };
    }

    /// <summary>
    /// A null list becomes an empty array; each listed item needs ObjectName.
    /// </summary>
    private static MySqlDatabaseBackupSettings[] ToObjectBackupSettings(
      BackupJobMySqlSettingsDc value)
    {
      return
        value.BackupItems
          ?.Select(p => new MySqlDatabaseBackupSettings
          {
            Name = p.ObjectName ??
                   throw new NullReferenceException(
                     "ObjectName is null.")
          })
          .ToArray() ??
        Array.Empty<MySqlDatabaseBackupSettings>();
    }

    /// <summary>
    /// Restore items are required (see ToObjectRestoreSettings), while BackupsSourceId and
    /// RestoreFolder are copied even when null.
    /// </summary>
    public static RestoreJobMySqlSettings FromDc(
      RestoreJobMySqlSettingsDc mySqlSettingsDc)
    {
      return new RestoreJobMySqlSettings()
      {
        SourceId = mySqlSettingsDc.SourceId ??
                   mySqlSettingsDc.SourceType.ToString(),
        BackupsSourceId = mySqlSettingsDc.BackupsSourceId,
        UniqueId = mySqlSettingsDc.SourceId.NotNullOrWhiteSpace(
          mySqlSettingsDc.SourceType.ToString()),
        CustomName = mySqlSettingsDc.CustomName,
        CommonSettings = MySql.ToCommonSettings(mySqlSettingsDc),
        ObjectRestoreSettings = MySql.ToObjectRestoreSettings(mySqlSettingsDc),
        RestoreFolder = mySqlSettingsDc.RestoreFolder,
        BeforeRestoreStartedEventHandlers = IJobSourceSettingsExtension.Events
          .GetBeforeRestoreStartedEventHandlers(mySqlSettingsDc).ToArrayIfNotArray(),
        AfterRestoreFinishedEventHandlers = IJobSourceSettingsExtension.Events
          .GetAfterRestoreFinishedEventHandlers(mySqlSettingsDc).ToArrayIfNotArray()
      };
    }

    /// <summary>
    /// Both names are required for every item; there are no per-file mappings for MySQL.
    /// </summary>
    private static MySqlDatabaseRestoreSettings[] ToObjectRestoreSettings(
      RestoreJobMySqlSettingsDc value)
    {
      return
      (
        from p in value.RestoreItems ??
                  throw new NullReferenceException(
                    "RestoreItems is null.")
        select new MySqlDatabaseRestoreSettings
        {
          SourceName = p.SourceObjectName ??
                       throw new NullReferenceException(
                         "SourceObjectName is null."),
          TargetName = p.TargetObjectName ??
                       throw new NullReferenceException(
                         "TargetObjectName is null.")
        }).ToArray();
    }

    public static MaintenanceJobMySqlSettings FromDc(
      MaintenanceJobMySqlSettingsDc mySqlSettingsDc
      )
    {
      return new MaintenanceJobMySqlSettings()
      {
        SourceId = mySqlSettingsDc.SourceId ?? mySqlSettingsDc.SourceType.ToString(),
        UniqueId = mySqlSettingsDc.SourceId.NotNullOrWhiteSpace(
          mySqlSettingsDc.SourceType.ToString()),
        CustomName = mySqlSettingsDc.CustomName,
        CommonSettings = MySql.ToCommonSettings(mySqlSettingsDc),
        MaintenanceHandlers = IJobSourceSettingsExtension.GetMaintenanceHandlers(mySqlSettingsDc)
          .ToArrayIfNotArray()
      };
    }

    /// <summary>
    /// The SSH tunnel is passed on only when it is present and IsEnabled is true; otherwise it is
    /// null.
    /// </summary>
    private static MySqlCommonSettings ToCommonSettings(
      AbstractMySqlSettingsDc value)
    {
      return new MySqlCommonSettings
      {
        AuthMethod = value.AuthMethod,
        CommandTimeout = value.CommandTimeout,
        ConnectTimeout = value.ConnectTimeout,
        LoginPath = value.LoginPath,
        Host = value.Host,
        MaxPacketSize = value.MaxPacketSize,
        MySqlBinFolder = value.MySqlBinFolder,
        Port = value.Port,
        SshTunnelSettings = value.SshTunnelSettings?.IsEnabled ?? false
          ? value.SshTunnelSettings.ToCommonSettings()
          : null,
        UserName = value.UserName,
        UserPassword = value.UserPassword
      };
    }
  }

  /// <summary>
  /// Converters for PostgreSQL sources; they follow the same rules as MySQL.
  /// </summary>
  private static class PgSql
  {
    public static BackupJobPgSqlSettings FromDc(
      BackupJobPgSqlSettingsDc pgSqlSettingsDc)
    {
      return new BackupJobPgSqlSettings
      {
        SourceId =
          pgSqlSettingsDc.SourceId ?? pgSqlSettingsDc.SourceType.ToString(),
        UniqueId = pgSqlSettingsDc.SourceId.NotNullOrWhiteSpace(
          pgSqlSettingsDc.SourceType.ToString()),
        CustomName = pgSqlSettingsDc.CustomName,
        ObjectBackupSettings = PgSql
          .ToObjectBackupSettings(pgSqlSettingsDc),
        ObjectTypes = pgSqlSettingsDc.BackupItemTypes,
        CommonSettings = PgSql.ToCommonSettings(pgSqlSettingsDc),
        BackupFolder = pgSqlSettingsDc.BackupFolder,
        BeforeBackupStartedEventHandlers = IJobSourceSettingsExtension.Events
          .GetBeforeBackupStartedEventHandlers(pgSqlSettingsDc).ToArrayIfNotArray(),
        AfterBackupFinishedEventHandlers = IJobSourceSettingsExtension.Events
          .GetAfterBackupFinishedEventHandlers(pgSqlSettingsDc).ToArrayIfNotArray(),
        AfterUploadsFinishedEventHandlers = IJobSourceSettingsExtension.Events
          .GetAfterUploadsFinishedEventHandlers(pgSqlSettingsDc).ToArrayIfNotArray()
      };
    }

    /// <summary>
    /// A null list becomes an empty array; each listed item needs ObjectName.
    /// </summary>
    private static PgSqlDatabaseBackupSettings[] ToObjectBackupSettings(
      BackupJobPgSqlSettingsDc value)
    {
      return
        value.BackupItems
          ?.Select(p => new PgSqlDatabaseBackupSettings()
          {
            Name = p.ObjectName ??
                   throw new NullReferenceException(
                     "ObjectName is null.")
          })
          .ToArray() ??
        Array.Empty<PgSqlDatabaseBackupSettings>();
    }

    public static RestoreJobPgSqlSettings FromDc(
      RestoreJobPgSqlSettingsDc pgSqlSettingsDc)
    {
      return new RestoreJobPgSqlSettings()
      {
        SourceId = pgSqlSettingsDc.SourceId ??
                   pgSqlSettingsDc.SourceType.ToString(),
        BackupsSourceId = pgSqlSettingsDc.BackupsSourceId,
        UniqueId = pgSqlSettingsDc.SourceId.NotNullOrWhiteSpace(
          pgSqlSettingsDc.SourceType.ToString()),
        CustomName = pgSqlSettingsDc.CustomName,
        CommonSettings = PgSql.ToCommonSettings(pgSqlSettingsDc),
        ObjectRestoreSettings = PgSql.ToObjectRestoreSettings(pgSqlSettingsDc),
        RestoreFolder = pgSqlSettingsDc.RestoreFolder,
        BeforeRestoreStartedEventHandlers = IJobSourceSettingsExtension.Events
          .GetBeforeRestoreStartedEventHandlers(pgSqlSettingsDc).ToArrayIfNotArray(),
        AfterRestoreFinishedEventHandlers = IJobSourceSettingsExtension.Events
          .GetAfterRestoreFinishedEventHandlers(pgSqlSettingsDc).ToArrayIfNotArray()
      };
    }

    /// <summary>
    /// Both names are required for every restore item; a missing RestoreItems throws.
    /// </summary>
    private static PgSqlDatabaseRestoreSettings[] ToObjectRestoreSettings(
      RestoreJobPgSqlSettingsDc value)
    {
      return
      (
        from p in value.RestoreItems ??
                  throw new NullReferenceException(
                    "RestoreItems is null.")
        select new PgSqlDatabaseRestoreSettings
        {
          SourceName = p.SourceObjectName ??
                       throw new NullReferenceException(
                         "SourceObjectName is null."),
          TargetName = p.TargetObjectName ??
                       throw new NullReferenceException(
                         "TargetObjectName is null.")
        }).ToArray();
    }

    public static MaintenanceJobPgSqlSettings FromDc(
      MaintenanceJobPgSqlSettingsDc pgSqlSettingsDc)
    {
      return new MaintenanceJobPgSqlSettings()
      {
        SourceId = pgSqlSettingsDc.SourceId ?? pgSqlSettingsDc.SourceType.ToString(),
        UniqueId = pgSqlSettingsDc.SourceId.NotNullOrWhiteSpace(
          pgSqlSettingsDc.SourceType.ToString()),
        CustomName = pgSqlSettingsDc.CustomName,
        CommonSettings = PgSql.ToCommonSettings(pgSqlSettingsDc),
        MaintenanceHandlers = IJobSourceSettingsExtension.GetMaintenanceHandlers(pgSqlSettingsDc)
          .ToArrayIfNotArray()
      };
    }

    private static PgSqlCommonSettings ToCommonSettings(
      AbstractPgSqlSettingsDc value)
    {
      // Encoding is mapped from WinName to PgName. First throws InvalidOperationException for a
      // name that is not listed, which Validate reports beforehand. A listed name without a PgName
      // gives a null Encoding. The tunnel rule is the same as for MySQL.
      return new PgSqlCommonSettings
      {
        CommandTimeout = value.CommandTimeout
        , ConnectedDatabase = value.ConnectedDatabase
        , ConnectTimeout = value.ConnectTimeout
        , Encoding = value.Encoding == null ? null : PgSqlDefaults.EnumerateCharSets().First(p => p.WinName == value.Encoding).PgName,
        Host = value.Host,
        PgSqlBinFolder = value.PgSqlBinFolder,
        Port = value.Port,
        SshTunnelSettings = value.SshTunnelSettings?.IsEnabled ?? false
          ? value.SshTunnelSettings.ToCommonSettings()
          : null,
        UserName = value.UserName,
        UserPassword = value.UserPassword
      };
    }
  }
}
