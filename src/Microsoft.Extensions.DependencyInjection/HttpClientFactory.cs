/*
 * Registers two named HttpClient setups, the default one and one named AmazonS3. Both get a
 * SocketsHttpHandler built from the registered IWebProxySettings, with the same pool,
 * connect-timeout and proxy rules and one shared connect callback. Only AmazonS3 adds a remote
 * certificate validation callback. IWebProxySettings must be registered, because each handler
 * resolves it with GetRequiredService.
 */
using System.Net;
using System.Net.Security;
using Microsoft.Extensions.Options;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.Utils;

namespace Microsoft.Extensions.DependencyInjection;

public static class HttpClientFactory
{
    public const string AmazonS3Name = "AmazonS3";
    static readonly TimeSpan DefaultConnectionTimeout = TimeSpan.FromSeconds(30);
    static readonly TimeSpan DefaultReadWriteTimeout = TimeSpan.FromSeconds(90);
    /// <summary>
    /// Pooled connections are dropped after 60 idle seconds and recycled after 5 minutes even while
    /// busy.
    /// </summary>
    static readonly TimeSpan DefaultPooledConnectionIdleTimeout = TimeSpan.FromSeconds(60);
    static readonly TimeSpan DefaultPooledConnectionLifetime = TimeSpan.FromMinutes(5);

    public static IServiceCollection ConfigureHttpClientFactory(this IServiceCollection services)
    {
        // Built once at registration, so every handler of both clients shares this callback and
        // its 90-second read and write timeouts.
        var o = new HttpUtils.ConnectCallbackOptions 
            { 
                ReadTimeout = DefaultReadWriteTimeout,
                WriteTimeout = DefaultReadWriteTimeout
            };
        var connectCallback = HttpUtils.GetHttpHanlderConnectCallback(o);

        services.AddHttpClient(Microsoft.Extensions.Options.Options.DefaultName, p =>
            {
                // An infinite client timeout stops HttpClient's default 100-second limit from
                // cutting off long transfers.
                p.Timeout = Timeout.InfiniteTimeSpan;
            })
            .ConfigurePrimaryHttpMessageHandler(serviceProvider =>
            {
                // Resolved inside the handler factory, so proxy settings are read again each time
                // a handler is built.
                var webProxySettings = serviceProvider.GetRequiredService<IWebProxySettings>();
                // UseProxy is true only when ProxyType isn't None. Cookies and automatic
                // decompression stay off.
                var handler = new SocketsHttpHandler
                {
                    UseCookies = false,
                    PooledConnectionLifetime = DefaultPooledConnectionLifetime,
                    PooledConnectionIdleTimeout = DefaultPooledConnectionIdleTimeout,
                    ConnectTimeout = DefaultConnectionTimeout,
                    ConnectCallback = connectCallback,
                    AutomaticDecompression = DecompressionMethods.None,
                    Proxy = webProxySettings.GetWebProxy(),
                    UseProxy = webProxySettings.ProxyType != WebProxyTypeEnum.None
                };

                return handler;
            });
        // Same as the default client, except SslOptions uses
        // HttpUtils.RemoteCertificateValidationCallback when checking server certificates.
        services.AddHttpClient(AmazonS3Name, p =>
            {
                p.Timeout = Timeout.InfiniteTimeSpan;
            })
            .ConfigurePrimaryHttpMessageHandler(serviceProvider =>
            {
                var webProxySettings = serviceProvider.GetRequiredService<IWebProxySettings>();
                var handler = new SocketsHttpHandler
                {
                    UseCookies = false,
                    PooledConnectionLifetime = DefaultPooledConnectionLifetime,
                    PooledConnectionIdleTimeout = DefaultPooledConnectionIdleTimeout,
                    ConnectTimeout = DefaultConnectionTimeout,
                    ConnectCallback = connectCallback,
                    AutomaticDecompression = DecompressionMethods.None,
                    Proxy = webProxySettings.GetWebProxy(),
                    UseProxy = webProxySettings.ProxyType != WebProxyTypeEnum.None,
                    SslOptions = new SslClientAuthenticationOptions
                    {
                        RemoteCertificateValidationCallback = HttpUtils.RemoteCertificateValidationCallback
                    }
                };

                return handler;
            });

        // Returns the same collection so registrations can be chained.
        return services;
    }
}
