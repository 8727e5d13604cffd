/*
 * Converts command-line data-contract storage settings into the storage settings that restore and
 * backup jobs use. Each public FromDc picks the concrete settings type by matching the runtime
 * type of the contract. It then copies the shared identity fields and passes connection details to
 * a private ToCommonSettings overload, chosen by the contract's base type. Backup conversion also
 * carries the emergency flag and a keep-settings dictionary per backup kind, built by
 * GetKeepSettings. An unknown contract type or a missing required connection field ends in an
 * exception, not in partially filled settings.
 */
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.Storage;
using Tortevik.SqlBak3.App.Job.Storage.Settings.BackblazeB2;
using Tortevik.SqlBak3.App.Job.Storage.Settings.Common;
using Tortevik.SqlBak3.App.Job.Storage.Settings.Folder;
using Tortevik.SqlBak3.App.Job.Storage.Settings.Ftp;
using Tortevik.SqlBak3.App.Job.Storage.Settings.Sftp;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.BackblazeB2;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.Folder;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.Ftp;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.Sftp;
using Tortevik.SqlBak3.App.SqlBakCli.Utils;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils;

internal static class IJobStorageSettingsDcExtension
{
    /// <summary>
    /// Restore conversion computes the shared fields once, then builds one settings object for the
    /// matched contract. Backblaze B2 also takes the download thread count, and every type except
    /// folder also takes ValidateFileChecksum.
    /// </summary>
    public static AbstractRestoreJobStorageSettings FromDc(this IRestoreJobStorageSettingsDc dc)
    {
        // Only a null StorageId falls back to StorageType.ToString(). An empty or whitespace id is
        // kept as it is here.
        var storageId = dc.StorageId ?? dc.StorageType.ToString();
        // UniqueId is derived separately, through NotNullOrWhiteSpace with the same fallback, not
        // through the null-only ?? used for storageId.
        var uniqueId = dc.StorageId.NotNullOrWhiteSpace(dc.StorageType.ToString());
        var customName = dc.CustomName;
        // Backup kinds are not read from the contract: every result gets the full list of known
        // kinds, built into a new array on each call.
        var backupKinds = BackupKindExt.EnumerateKnownBackupKinds().ToArray();

        // Each arm tests the runtime type of dc, and js is typed as the matching concrete
        // contract, so js.ToCommonSettings() binds to the overload for that contract's abstract
        // base. Any other implementation falls to the last arm and throws DevException naming the
        // storage type.
        return dc switch
        {
            RestoreJobBackblazeB2SettingsDc js => new RestoreJobBackblazeB2Settings()
            {
                StorageId = storageId,
                UniqueId = uniqueId,
                CustomName = customName,
                CommonSettings = js.ToCommonSettings(),
                DownloadThreadsCount = js.DownloadThreadsCount,
                ValidateFileChecksum = js.ValidateFileChecksum,
                BackupKinds = backupKinds
            },
            RestoreJobFolderSettingsDc js => new RestoreJobFolderSettings()
            {
                StorageId = storageId,
                UniqueId = uniqueId,
                CustomName = customName,
                CommonSettings = js.ToCommonSettings(),
                BackupKinds = backupKinds
            },
            RestoreJobFtpSettingsDc js => new RestoreJobFtpSettings()
            {
                StorageId = storageId,
                UniqueId = uniqueId,
                CustomName = customName,
                CommonSettings = js.ToCommonSettings(),
                ValidateFileChecksum = js.ValidateFileChecksum,
                BackupKinds = backupKinds
            },
            RestoreJobSftpSettingsDc js => new RestoreJobSftpSettings()
            {
                StorageId = storageId,
                UniqueId = uniqueId,
                CustomName = customName,
                CommonSettings = js.ToCommonSettings(),
                ValidateFileChecksum = js.ValidateFileChecksum,
                BackupKinds = backupKinds
            },
            _ => throw new DevException($"Can't cast {nameof(IRestoreJobStorageSettingsDc)} to {nameof(AbstractRestoreJobStorageSettings)}. Storage type: {dc.StorageType}.")
        };
    }

    /// <summary>
    /// Backup counterpart of the restore conversion. Backblaze B2 takes the upload thread count
    /// instead of a download count, and every result also carries IsEmergency and the keep
    /// settings.
    /// </summary>
    public static AbstractBackupJobStorageSettings FromDc(this IBackupJobStorageSettingsDc dc)
    {
        var storageId = dc.StorageId ?? dc.StorageType.ToString();
        var uniqueId = dc.StorageId.NotNullOrWhiteSpace(dc.StorageType.ToString());
        var customName = dc.CustomName;
        var isEmergency = dc.IsEmergency;
        // Keep settings are built before the type match, so an error there, such as a duplicate
        // backup kind, surfaces before the DevException for an unsupported contract type.
        var keepSettings = dc.GetKeepSettings();
        var backupKinds = BackupKindExt.EnumerateKnownBackupKinds().ToArray();

        return dc switch
        {
            BackupJobBackblazeB2SettingsDc js => new BackupJobBackblazeB2Settings()
            {
                StorageId = storageId,
                UniqueId = uniqueId,
                CustomName = customName,
                CommonSettings = js.ToCommonSettings(),
                UploadThreadsCount = js.UploadThreadsCount,
                ValidateFileChecksum = js.ValidateFileChecksum,
                IsEmergency = isEmergency,
                KeepSettings = keepSettings,
                BackupKinds = backupKinds
            },
            BackupJobFolderSettingsDc js => new BackupJobFolderSettings()
            {
                StorageId = storageId,
                UniqueId = uniqueId,
                CustomName = customName,
                CommonSettings = js.ToCommonSettings(),
                IsEmergency = isEmergency,
                KeepSettings = keepSettings,
                BackupKinds = backupKinds
            },
            BackupJobFtpSettingsDc js => new BackupJobFtpSettings()
            {
                StorageId = storageId,
                UniqueId = uniqueId,
                CustomName = customName,
                CommonSettings = js.ToCommonSettings(),
                ValidateFileChecksum = js.ValidateFileChecksum,
                IsEmergency = isEmergency,
                KeepSettings = keepSettings,
                BackupKinds = backupKinds
            },
            BackupJobSftpSettingsDc js => new BackupJobSftpSettings()
            {
                StorageId = storageId,
                UniqueId = uniqueId,
                CustomName = customName,
                CommonSettings = js.ToCommonSettings(),
                ValidateFileChecksum = js.ValidateFileChecksum,
                IsEmergency = isEmergency,
                KeepSettings = keepSettings,
                BackupKinds = backupKinds
            },
            _ => throw new DevException($"Can't cast {nameof(IBackupJobStorageSettingsDc)} to {nameof(AbstractBackupJobStorageSettings)}. Storage type: {dc.StorageType}.")
        };
    }

    #region Implementation

    #region ToCommonSettings

    /// <summary>
    /// Access key, key id, bucket name and path are all required. A null in any of them throws
    /// NullReferenceException naming that field instead of producing settings with a missing value.
    /// </summary>
    private static BackblazeB2CommonSettings ToCommonSettings(this AbstractBackblazeB2SettingsDc value) => new()
    {
        AccessKey = value.AccessKey ?? throw new NullReferenceException("AccessKey is null."),
        AccessKeyId = value.AccessKeyId ?? throw new NullReferenceException("AccessKeyId is null."),
        BucketName = value.BucketName ?? throw new NullReferenceException("BucketName is null"),
        Path = value.Path ?? throw new NullReferenceException("Path is null."),
    };

    /// <summary>
    /// Only Path is required; user name and password are copied even when null.
    /// </summary>
    private static FolderCommonSettings ToCommonSettings(this AbstractFolderSettingsDc value) => new()
    {
        UserName = value.UserName,
        UserPassword = value.UserPassword,
        Path = value.Path ?? throw new NullReferenceException("Path is null."),
    };

    /// <summary>
    /// User name, server name and path are required, while password and the remaining transfer
    /// options are copied unchanged. Encoding is always UTF-8, whatever the contract holds, and a
    /// null TrustServerCertificate is replaced by its underlying type's default through
    /// GetValueOrDefault.
    /// </summary>
    private static FtpCommonSettings ToCommonSettings(this AbstractFtpSettingsDc value) => new()
    {
        UserName = value.UserName ?? throw new NullReferenceException("UserName is null."),
        Password = value.UserPassword,
        ServerName = value.ServerName ?? throw new NullReferenceException("ServerName is null."),
        ServerPort = value.ServerPort,
        Timeout = value.Timeout,
        Encoding = System.Text.Encoding.UTF8,
        UseLargeBuffers = value.UseLargeBuffers,
        KeepAliveDuringTransferInterval = value.KeepAliveDuringTransferInterval,
        MaxTransferSpeed = value.MaxTransferSpeed,
        Path = value.Path ?? throw new NullReferenceException("Path is null."),

        SslMode = value.SslMode,
        Passive = value.IsPassive,
        ConnectPassiveLater = value.ConnectPassiveLater,
        ServerCertificateThumbprint = value.ServerCertificateThumbprint,
        DisableInvalidPassiveModeAddressWorkaround = value.DisableInvalidPassiveModeAddressWorkaround,
        EnableControlConnectionFlushing = value.EnableControlConnectionFlushing,
        PauseBeforeUploadClose = value.PauseBeforeUploadClose,
        EnableMLST = value.EnableMLST,
        TrustServerCertificate = value.TrustServerCertificate.GetValueOrDefault(),
    };

    /// <summary>
    /// Uses the same required fields and fixed UTF-8 encoding as FTP. The MD5 fingerprint arrives
    /// as a hex string and is converted to bytes, and the private key is read through
    /// SshUtils.ReadPrivateKey. When either source is null, the target stays null and no conversion
    /// is attempted.
    /// </summary>
    private static SftpCommonSettings ToCommonSettings(this AbstractSftpSettingsDc value)
    {
        return new()
        {
            UserName = value.UserName ?? throw new NullReferenceException("UserName is null."),
            Password = value.UserPassword,
            ServerName = value.ServerName ?? throw new NullReferenceException("ServerName is null."),
            ServerPort = value.ServerPort,
            Timeout = value.Timeout,
            Encoding = System.Text.Encoding.UTF8,
            UseLargeBuffers = value.UseLargeBuffers,
            KeepAliveDuringTransferInterval = value.KeepAliveDuringTransferInterval,
            MaxTransferSpeed = value.MaxTransferSpeed,
            Path = value.Path ?? throw new NullReferenceException("Path is null."),

            AuthenticationMethod = value.AuthenticationMethod,
            ServerFingerprintMD5 = value.ServerFingerprintMD5 == null ? null : value.ServerFingerprintMD5.ConvertHexStringToByteArray(),
            SshPrivateKeyData = value.SshPrivateKey == null ? null : SshUtils.ReadPrivateKey(value.SshPrivateKey),
            SshPrivateKeyPassword = value.SshPrivateKeyPassword,
        };
    }

    #endregion

    #region GetKeepSettings

    /// <summary>
    /// A null KeepSettings list yields an empty dictionary. Otherwise each entry is keyed by its
    /// BackupKind and converted with its own FromDc, and two entries with the same kind make
    /// ToDictionary throw ArgumentException.
    /// </summary>
    private static IDictionary<BackupKindEnum, IStorageKeepSettings> GetKeepSettings(this IBackupJobStorageSettingsDc value)
    {
        var keepSettings =
            value.KeepSettings?.ToDictionary(p => p.BackupKind, p => p.FromDc()) ??
            new();

        return keepSettings;
    }

    #endregion

    #endregion
}
