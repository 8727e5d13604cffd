/*
 * Holds proxy settings shared by the FTP and SFTP variants, generic over their proxy-type and
 * authentication-method enums. Each property is set only at initialization. Host must be supplied.
 * Every other property falls back to its type default: zero, false or null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Tortevik.SqlBak3.Common.Net;

namespace Tortevik.SqlBak3.App.Common.Settings;

public abstract class RebexProxySettings<TProxyType, TProxyAuthenticationMethod> : IRebexProxySettings<TProxyType, TProxyAuthenticationMethod> 
    where TProxyType : struct, Enum 
    where TProxyAuthenticationMethod : struct, Enum
{
    public TProxyType ProxyType { get; init; }

    public TProxyAuthenticationMethod AuthenticationMethod { get; init; }

    public required string Host { get; init; }

    public int Port { get; init; }

    public bool BypassProxyOnLocal { get; init; }

    public string[]? BypassList { get; init; }

    /// <summary>
    /// Exposes the array through the interface as a read-only sequence. Callers that hold the
    /// interface see only the enumerable view, and a null array stays null.
    /// </summary>
    IEnumerable<string>? IRebexProxySettings<TProxyType, TProxyAuthenticationMethod>.BypassList => BypassList;

    public string? UserName { get; init; }

    public string? Password { get; init; }

    public string? Domain { get; init; }

    public string? HttpUserAgent { get; init; }

    public int? LocalPortMin { get; init; }

    public int? LocalPortMax { get; init; }

    public int? SendBufferSize { get; init; }

    public int? ReceiveBufferSize { get; init; }

    public int SendRetryTimeout { get; init; }

    public Encoding? Encoding { get; init; }
}
