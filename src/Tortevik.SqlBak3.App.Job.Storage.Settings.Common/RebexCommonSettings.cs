using System.Text;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Common
{
    /// <summary>
    /// Shared by the FTP and SFTP common settings. Only UserName and ServerName are required here;
    /// ServerPort and Timeout stay 0 when not set.
    /// </summary>
    public class RebexCommonSettings : AbstractStorageCommonSettings
    {
        /// <summary>
        /// Username to log in with
        /// </summary>
        public required string UserName { get; init; }

        /// <summary>
        /// Password to log in with, may be an empty string or null for SFTP with public key authentication
        /// </summary>
        public string? Password { get; init; }

        /// <summary>
        /// SFTP or FTP server name to connect to
        /// </summary>
        public required string ServerName { get; init; }

        /// <summary>
        /// SFTP or FTP server port to connect to
        /// </summary>
        public int ServerPort { get; init; }

        /// <summary>
        /// Whether to use larger buffers for data transfer (recommended for high speed connections)
        /// </summary>
        public bool UseLargeBuffers { get; init; }

        /// <summary>
        /// Encoding to use for SFTP operations
        /// </summary>
        public Encoding Encoding { get; init; }

        /// <summary>
        /// Network operation timeout in milliseconds
        /// </summary>
        public int Timeout { get; init; }

        /// <summary>
        /// Send keep alive during file transfer with given interval (milliseconds), or null to disable keep alive during file transfer (default).
        /// </summary>
        public int? KeepAliveDuringTransferInterval { get; init; }

        /// <summary>
        /// Limit for file transfer speed in bytes per second, or null for unlimited speed.
        /// </summary>
        public int? MaxTransferSpeed { get; init; }

        /// <summary>
        /// The port is written as a plain decimal, e.g. host "backup" with port 2222 gives
        /// "backup:2222"; an unset port gives "backup:0".
        /// </summary>
        internal override string GetDefaultName() => $"{ServerName}:{ServerPort:d}";
    }
}
