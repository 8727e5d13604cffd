/*
 * Declares the connection settings shared by FTP-family storage handlers: server address,
 * credentials, text encoding, timeout, transfer limits, keep-alive interval and checksum
 * validation, plus a generic variant that adds optional proxy settings.
 */
using System.Text;

namespace Tortevik.SqlBak3.App.Storage.FTP;

public interface IFtpSettingsBase : Common.IStorageSettingsBase
{
    string ServerName { get; }

    int ServerPort { get; }

    string UserName { get; }

    string Password { get; }

    Encoding Encoding { get; }

    int Timeout { get; }

    int? MaxTransferSpeed { get; }

    bool UseLargeBuffers { get; }

    int? KeepAliveDuringTransferInterval { get; }

    bool ValidateFileChecksum { get; }
}

public interface IFtpSettingsBase<TProxySettings> : IFtpSettingsBase
{
    TProxySettings? ProxySettings { get; }
}
