/*
 * Builds the flat SFTP handler settings from a backup or restore job's SFTP settings. The
 * protected constructor copies the SSH authentication fields first, then the shared Rebex
 * connection fields, then the path. Each public constructor chains to it and adds only its job
 * type's checksum flag. [SetsRequiredMembers] holds because ServerName, UserName and Path are all
 * assigned in the protected constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using static Tortevik.SqlBak3.App.Storage.FTP.SftpObjectsHandler;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.SqlBak3.Common.Storage.Ftp;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Sftp
{
    internal class SftpObjectsHandlerSettings : IStorageSettings
    {
        [SetsRequiredMembers]
        protected SftpObjectsHandlerSettings(SftpCommonSettings commonSettings, string? pathOverride = null)
        {
            // These SSH-specific fields come from SftpCommonSettings and are copied before the
            // shared connection fields.
            AuthenticationMethod = commonSettings.AuthenticationMethod;
            SshPrivateKeyData = commonSettings.SshPrivateKeyData;
            SshPrivateKeyPassword = commonSettings.SshPrivateKeyPassword;
            ServerFingerprintMD5 = commonSettings.ServerFingerprintMD5;

            // The proxy type here is the SFTP one; no job setting supplies it, so it starts null.
            ProxySettings = null;

            ServerName = commonSettings.ServerName;
            ServerPort = commonSettings.ServerPort;
            UserName = commonSettings.UserName;
            Password = commonSettings.Password;
            Encoding = commonSettings.Encoding;
            Timeout = commonSettings.Timeout;
            MaxTransferSpeed = commonSettings.MaxTransferSpeed;
            UseLargeBuffers = commonSettings.UseLargeBuffers;
            KeepAliveDuringTransferInterval = commonSettings.KeepAliveDuringTransferInterval;

            // A non-null override replaces commonSettings.Path; null keeps it.
            Path = pathOverride ?? commonSettings.Path;
        }

        [SetsRequiredMembers]
        public SftpObjectsHandlerSettings(BackupJobSftpSettings settings, string? pathOverride = null)
            : this(settings.CommonSettings, pathOverride)
        {
            // The checksum flag lives on the job settings, not the common ones, so it is set after
            // chaining.
            ValidateFileChecksum = settings.ValidateFileChecksum;
        }

        [SetsRequiredMembers]
        public SftpObjectsHandlerSettings(RestoreJobSftpSettings settings, string? pathOverride = null)
            : this(settings.CommonSettings, pathOverride)
        {
            ValidateFileChecksum = settings.ValidateFileChecksum;
        }

        #region IFtpSettingsBase

        public SftpAuthenticationMethodEnum AuthenticationMethod { get; set; }
        /// <summary>
        /// This property shares the array instance held by SftpCommonSettings, so changing its
        /// bytes affects both objects.
        /// </summary>
        public byte[]? SshPrivateKeyData { get; set; }
        public string? SshPrivateKeyPassword { get; set; }
        public byte[]? ServerFingerprintMD5 { get; set; }
        public ISftpProxySettings? ProxySettings { get; set; }
        public required string ServerName { get; set; }
        public int ServerPort { get; set; }
        public required string UserName { get; set; }
        public string? Password { get; set; }
        public Encoding Encoding { get; set; }
        public int Timeout { get; set; }
        public int? MaxTransferSpeed { get; set; }
        public bool UseLargeBuffers { get; set; }
        public int? KeepAliveDuringTransferInterval { get; set; }

        #endregion
        #region IStorageSettings

        public required string Path { get; set; }
        public bool ValidateFileChecksum { get; set; }

        #endregion
    }
}
