/*
 * Turns the stored proxy settings into an IWebProxy: the HttpClient default proxy, a WebProxy
 * built from these fields, or null for any other proxy type.
 */
using System;
using System.Net;
using System.Net.Http;
using JetBrains.Annotations;

namespace Tortevik.SqlBak3.Common.Net;

[PublicAPI]
public interface IWebProxySettings {
    public WebProxyTypeEnum ProxyType { get; }
    public Uri? Address { get; }
    public bool BypassProxyOnLocal { get; }
    public bool UseDefaultCredentials { get; }
    public NetworkCredential? Credentials { get; }
    public string[]? BypassList { get; }

    public IWebProxy? GetWebProxy() {
        var webProxy = ProxyType switch {
            WebProxyTypeEnum.SystemDefault => HttpClient.DefaultProxy,
            WebProxyTypeEnum.Custom => new WebProxy {
                Address = Address,
                BypassProxyOnLocal = BypassProxyOnLocal,
                UseDefaultCredentials = UseDefaultCredentials,
                BypassList = BypassList,
            },
            _ => null,
        };
        
        // Explicit credentials are set only when default credentials are off; for SystemDefault
        // they go onto the object that HttpClient.DefaultProxy returns.
        if (webProxy is not null && !UseDefaultCredentials) {
            webProxy.Credentials = Credentials;
        }
        
        return webProxy;
    }
}
