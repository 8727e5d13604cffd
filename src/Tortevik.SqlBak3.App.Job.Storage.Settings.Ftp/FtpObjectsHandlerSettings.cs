/*
 * Builds the flat FTP handler settings from a backup or restore job's FTP settings. The protected
 * constructor copies the FTP-specific options first, then the connection fields inherited from the
 * Rebex common settings, then the path. The public constructors chain to it and add only the
 * checksum flag from their job type. Because every required member is set in the protected
 * constructor, [SetsRequiredMembers] lets callers skip an object initializer.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using static Tortevik.SqlBak3.App.Storage.FTP.FtpObjectsHandler;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.SqlBak3.Common.Storage.Ftp;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Ftp
{
    internal class FtpObjectsHandlerSettings : IStorageSettings
    {
        [SetsRequiredMembers]
        protected FtpObjectsHandlerSettings(FtpCommonSettings commonSettings, string? pathOverride = null)
        {
            // These are the FTP-only options from FtpCommonSettings: the encryption mode,
            // passive-mode behaviour, listing commands and certificate checks.
            SslMode = commonSettings.SslMode;
            Passive = commonSettings.Passive;
            ConnectPassiveLater = commonSettings.ConnectPassiveLater;
            DisableInvalidPassiveModeAddressWorkaround = commonSettings.DisableInvalidPassiveModeAddressWorkaround;
            EnableControlConnectionFlushing = commonSettings.EnableControlConnectionFlushing;
            PauseBeforeUploadClose = commonSettings.PauseBeforeUploadClose;
            EnableMLST = commonSettings.EnableMLST;
            ServerCertificateThumbprint = commonSettings.ServerCertificateThumbprint;
            TrustServerCertificate = commonSettings.TrustServerCertificate;

            // Nothing in the job settings carries a proxy, so ProxySettings starts null; it stays
            // settable afterwards.
            ProxySettings = null;

            // These connection fields are declared on RebexCommonSettings and shared with SFTP;
            // Password may be null, and the two nullable ints keep null as given.
            ServerName = commonSettings.ServerName;
            ServerPort = commonSettings.ServerPort;
            UserName = commonSettings.UserName;
            Password = commonSettings.Password;
            Encoding = commonSettings.Encoding;
            Timeout = commonSettings.Timeout;
            MaxTransferSpeed = commonSettings.MaxTransferSpeed;
            UseLargeBuffers = commonSettings.UseLargeBuffers;
            KeepAliveDuringTransferInterval = commonSettings.KeepAliveDuringTransferInterval;

            // A non-null override replaces the stored path: pathOverride "backups/extra" targets
            // that folder, while null keeps commonSettings.Path.
            Path = pathOverride ?? commonSettings.Path;
        }

        [SetsRequiredMembers]
        public FtpObjectsHandlerSettings(BackupJobFtpSettings settings, string? pathOverride = null)
            : this(settings.CommonSettings, pathOverride)
        {
            // The flag is set after chaining, since the common settings do not carry the checksum
            // flag.
            ValidateFileChecksum = settings.ValidateFileChecksum;
        }

        [SetsRequiredMembers]
        public FtpObjectsHandlerSettings(RestoreJobFtpSettings settings, string? pathOverride = null)
            : this(settings.CommonSettings, pathOverride)
        {
            ValidateFileChecksum = settings.ValidateFileChecksum;
        }

        #region IFtpSettingsBase

        public FtpSslModeEnum SslMode { get; set; }
        public bool Passive { get; set; }
        public bool ConnectPassiveLater { get; set; }
        public bool DisableInvalidPassiveModeAddressWorkaround { get; set; }
        public bool EnableControlConnectionFlushing { get; set; }
        public bool PauseBeforeUploadClose { get; set; }
        public bool EnableMLST { get; set; }
        public string? ServerCertificateThumbprint { get; set; }
        public bool TrustServerCertificate { get; set; }
        /// <summary>
        /// This property is nullable and not required, unlike ServerName and UserName, which the
        /// compiler forces the constructor to set.
        /// </summary>
        public IFtpProxySettings? ProxySettings { get; set; }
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
