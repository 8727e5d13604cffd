using Tortevik.SqlBak3.App.Job.Storage.Settings.Common;
using Tortevik.SqlBak3.Common.Storage.Ftp;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Ftp
{
    /// <summary>
    /// FTP-only options layered on the shared Rebex connection settings. Every bool here defaults
    /// to false, so unset options leave passive mode, late passive connect, flushing, the upload
    /// pause, MLSD/MLST and certificate trust off. DisableInvalidPassiveModeAddressWorkaround is
    /// inverted: its false default keeps the passive-address workaround on. SslMode takes the
    /// enum's zero value when not set, and the inherited Password may be null.
    /// </summary>
    public class FtpCommonSettings : RebexCommonSettings
    {
        /// <summary>
        /// Encryption method to use
        /// </summary>
        public FtpSslModeEnum SslMode { get; init; }

        /// <summary>
        /// Whether to use passive mode
        /// </summary>
        public bool Passive { get; init; }

        /// <summary>
        /// MD5 thumbprint of the server's certificate
        /// </summary>
        public string? ServerCertificateThumbprint { get; init; }

        /// <summary>
        /// Whether to connect in the passive mode later, after command channel is already connected
        /// </summary>
        public bool ConnectPassiveLater { get; init; }

        /// <summary>
        /// Disable special workaround for some non-standard ftp servers
        /// <list type="bullet">
        ///   <item><description/>
        ///   If this option is checked by default, workaround for some ftp servers is enabled, so instead of attempting to connect
        ///   to an address specified in response to passive command, it will attempt to connect to the server's address.
        /// </description></item></list>
        /// </summary>
        public bool DisableInvalidPassiveModeAddressWorkaround { get; init; }

        /// <summary>
        /// Whether to enable flushing control connection before writing each command
        /// <list type="bullet">
        ///   <item><description/>
        ///   If this option is checked, control connection will be explicitly flushed before each command is written.
        ///   This causes packets to be sent immediately and improves communication speed.
        ///   <para/>
        ///   If this option is not checked, commands will be sent as soon as TCP stack decides so.
        /// </description></item></list>
        /// </summary>
        public bool EnableControlConnectionFlushing { get; init; }

        /// <summary>
        /// Whether to pause for 300 milliseconds before closing an upload connection
        /// <list type="bullet">
        ///   <item><description/>
        ///   If enabled, the library will wait for 300 milliseconds before closing the upload connection after reading
        ///   the file contents. This ensures that the upload connection remains open for a short period.
        ///   This is useful for some ftp servers that require the upload connection to remain open for a short period.
        ///   Examples: EXAVault.com.
        /// </description></item></list>
        /// </summary>
        public bool PauseBeforeUploadClose { get; init; }

        /// <summary>
        /// Whether to enable MLSD and MLST commands
        /// <list type="bullet">
        ///   <item><description/>
        ///   If enabled, the library will able to use MLSD and MLST commands to list directory contents and get file information.
        ///   This is useful for some ftp servers that support MLST command.
        ///   Examples: jaguar.ftp.tools.
        /// </description></item></list>
        /// </summary>
        public bool EnableMLST { get; init; }

        /// <summary>
        /// If `true`, the library will trust the server certificate without further validation.
        /// </summary>
        public bool TrustServerCertificate { get; init; }
    }
}
