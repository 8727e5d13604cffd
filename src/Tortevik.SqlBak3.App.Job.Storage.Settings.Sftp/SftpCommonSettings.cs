using Tortevik.SqlBak3.App.Job.Storage.Settings.Common;
using Tortevik.SqlBak3.Common.Storage.Ftp;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Sftp
{
    /// <summary>
    /// SFTP options on the Rebex base. Key data, key password and server fingerprint are all
    /// nullable, and AuthenticationMethod takes the enum's zero value when not set.
    /// </summary>
    public class SftpCommonSettings : RebexCommonSettings
    {
        /// <summary>
        /// SFTP authentication method
        /// </summary>
        public SftpAuthenticationMethodEnum AuthenticationMethod { get; init; }

        /// <summary>
        /// SSH private key data for the SFTP authentication
        /// </summary>
        public byte[]? SshPrivateKeyData { get; init; }

        /// <summary>
        /// SSH private key password for the SFTP authentication
        /// </summary>
        public string? SshPrivateKeyPassword { get; init; }

        /// <summary>
        /// MD5 fingerprint of the server's public key
        /// </summary>
        public byte[]? ServerFingerprintMD5 { get; init; }
    }
}
