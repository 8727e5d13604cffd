/*
 * Holds web proxy settings: proxy type, address, bypass rules and credentials. It can use either
 * explicit credentials or the default ones.
 */
using System;
using System.Net;
using Tortevik.SqlBak3.Common.Net;

namespace Tortevik.SqlBak3.App.Common.Settings;

public class WebProxySettings : IWebProxySettings
{
    public WebProxyTypeEnum ProxyType { get; init; }

    public Uri? Address { get; init; }
    
    public bool BypassProxyOnLocal { get; init; }
    
    public bool UseDefaultCredentials { get; init; }
    
    public NetworkCredential? Credentials { get; init; }
    
    public string[]? BypassList { get; init; }
}
