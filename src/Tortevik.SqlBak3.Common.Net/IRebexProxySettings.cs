namespace Tortevik.SqlBak3.Common.Net;

/// <summary>
/// Represents the configuration settings for a Rebex-compatible proxy.
/// </summary>
/// <typeparam name="TProxyType">The enumeration type used to define proxy types.</typeparam>
/// <typeparam name="TProxyAuthenticationMethod">The enumeration type used to define proxy authentication methods.</typeparam>
public interface IRebexProxySettings<TProxyType, TProxyAuthenticationMethod>
    where TProxyType : Enum
    where TProxyAuthenticationMethod : Enum
{
    /// <summary>
    /// Gets the host (e.g., URL or IP address) of the proxy server.
    /// </summary>
    string Host { get; }

    /// <summary>
    /// Gets the port number to be used when connecting to the proxy server.
    /// </summary>
    int Port { get; }

    /// <summary>
    /// Gets the type of the proxy used for connections.
    /// </summary>
    TProxyType ProxyType { get; }

    /// <summary>
    /// Gets the authentication method used to authenticate the proxy connection, e.g. FTP proxy server.
    /// </summary>
    TProxyAuthenticationMethod AuthenticationMethod { get; }
    
    /// <summary>
    /// Gets a collection of host names or IP addresses that should bypass the proxy.
    /// </summary>
    IEnumerable<string> BypassList { get; }
    
    /// <summary>
    /// Gets a value that indicates whether the proxy server should be bypassed for local addresses, e.g. FTP proxy server.
    /// </summary>
    bool BypassProxyOnLocal { get; }

    /// <summary>
    /// Gets the timeout value for retrying to send a request through the proxy, e.g. FTP proxy server.
    /// </summary>
    int SendRetryTimeout { get; }

    /// <summary>
    /// Gets the minimum port number to be used for the local endpoint when making connections through the proxy, e.g. FTP proxy server.
    /// </summary>
    int? LocalPortMin { get; }

    /// <summary>
    /// Gets the maximum port number to be used for the local endpoint when making connections through the proxy, e.g. FTP proxy server.
    /// </summary>
    int? LocalPortMax { get; }

    /// <summary>
    /// Gets the encoding used for the proxy connection, e.g. FTP proxy server.
    /// </summary>
    System.Text.Encoding Encoding { get; }

    /// <summary>
    /// Gets the user name to be used for proxy authentication, e.g. FTP proxy server.
    /// </summary>
    string? UserName { get; }

    /// <summary>
    /// Gets the domain to be used for proxy authentication.
    /// </summary>
    string? Domain { get; }

    /// <summary>
    /// Gets the password to be used for proxy authentication.
    /// </summary>
    string? Password { get; }

    /// <summary>
    /// Gets the custom HTTP User-Agent header to be sent with HTTP requests, e.g. FTP proxy server.
    /// </summary>
    string? HttpUserAgent { get; }

    /// <summary>
    /// Gets the size of the send buffer used for sending data, e.g. FTP proxy server.
    /// </summary>
    int? SendBufferSize { get; }

    /// <summary>
    /// Gets the size of the receive buffer used for receiving data, e.g. FTP proxy server.
    /// </summary>
    int? ReceiveBufferSize { get; }
}

/// <summary>
/// Defaults for both FTP and SFTP proxies. None and Basic both hold 0, so default() of each enum
/// already means no proxy with basic authentication.
/// </summary>
public static class RebexProxyDefaults
{
    public const FtpProxyTypeEnum FtpProxyType = FtpProxyTypeEnum.None;
    public const FtpProxyAuthenticationMethodEnum FtpProxyAuthenticationMethod = FtpProxyAuthenticationMethodEnum.Basic;

    /// <summary>
    /// The SFTP enums lack the FTP-only proxy types 5–8, so these constants cannot be replaced by
    /// the FTP ones.
    /// </summary>
    public const SftpProxyTypeEnum SftpProxyType = SftpProxyTypeEnum.None;
    public const SftpProxyAuthenticationMethodEnum SftpProxyAuthenticationMethod = SftpProxyAuthenticationMethodEnum.Basic;

    /// <summary>
    /// True, unlike default(bool), so an unset boolean field would not match this default.
    /// </summary>
    public const bool BypassProxyOnLocal = true;

    /// <summary>
    /// Const values are compiled into calling assemblies, so a change here takes effect only after
    /// those are rebuilt.
    /// </summary>
    public const int Timeout = 1000;
}
