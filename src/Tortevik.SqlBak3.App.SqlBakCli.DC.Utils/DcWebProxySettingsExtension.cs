/*
 * Maps web proxy settings between the JSON contract and IWebProxySettings. The address string
 * becomes a Uri, and the user name, password and domain become a NetworkCredential; the reverse
 * mapping takes them apart again. Both directions accept null input.
 */
using Tortevik.SqlBak3.App.Common.Settings;
using Tortevik.SqlBak3.App.SqlBakCli.DC.App;
using Tortevik.SqlBak3.Common.Net;
using System;
using System.Linq;
using System.Net;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils
{
  internal static class IWebProxySettingsExtension
  {
    public static IWebProxySettings FromDc(this WebProxySettingsDc value) => FromDcImpl(value ?? new());

    /// <summary>
    /// The address must be absolute, or the Uri constructor throws. Credentials are created only
    /// when a user name is given, so a password without a user name is dropped.
    /// </summary>
    private static IWebProxySettings FromDcImpl(this WebProxySettingsDc value) => new WebProxySettings
    {
      ProxyType = value.ProxyType,
      Address = string.IsNullOrEmpty(value.Address) ? null : new Uri(value.Address, UriKind.Absolute),
      BypassProxyOnLocal = value.BypassProxyOnLocal,
      BypassList = value.BypassList?.ToArray(),
      UseDefaultCredentials = value.UseDefaultCredentials,
      Credentials = string.IsNullOrEmpty(value.UserName) ? null : new NetworkCredential
      (
        userName: value.UserName,
        password: value.Password,
        domain: value.Domain
      )
    };

    public static WebProxySettingsDc ToDc(this IWebProxySettings value) => (value != null ? value.ToDcImpl() : default) ?? new();

    private static WebProxySettingsDc ToDcImpl(this IWebProxySettings value) => new WebProxySettingsDc
    {
      ProxyType = value.ProxyType,
      Address = value.Address?.ToString(),
      BypassProxyOnLocal = value.BypassProxyOnLocal,
      BypassList = value.BypassList?.ToArray(),
      UseDefaultCredentials = value.UseDefaultCredentials,
      UserName = value.Credentials?.UserName,
      Password = value.Credentials?.Password,
      Domain = value.Credentials?.Domain
    };
  }
}
