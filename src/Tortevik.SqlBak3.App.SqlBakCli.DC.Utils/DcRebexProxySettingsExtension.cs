/*
 * Converts FTP and SFTP proxy settings between their JSON data contracts and the interfaces used
 * by the network code. All four mappings copy the same field set, so a field added to one must be
 * added to the other three. Reading accepts a missing object and fills gaps, while writing copies
 * the values through as they are.
 */
using Tortevik.SqlBak3.App.Common.Settings;
using Tortevik.SqlBak3.App.SqlBakCli.DC.App;
using Tortevik.SqlBak3.Common.Net;
using System.Linq;
using System.Text;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils
{
  internal static class IRebexProxySettingsExtension
  {
    /// <summary>
    /// A null contract is replaced by a default one, so the caller always gets a settings object
    /// whose Host is at worst an empty string.
    /// </summary>
    public static IFtpProxySettings FromDc(this FtpProxySettingsDc value) => FromDcImpl(value ?? new());

    /// <summary>
    /// Host falls back to an empty string and a null Port to the type's default. Encoding is looked
    /// up by name only when a name is given, so an unknown name throws from Encoding.GetEncoding.
    /// ToArray gives the result its own copy of the bypass list.
    /// </summary>
    private static IFtpProxySettings FromDcImpl(this FtpProxySettingsDc value) => new FtpProxySettings
    {
      ProxyType = value.ProxyType,
      Host = value.Host ?? string.Empty,
      Port = value.Port ?? default,
      AuthenticationMethod = value.AuthenticationMethod,
      UserName = value.UserName,
      Password = value.Password,
      Domain = value.Domain,
      LocalPortMax = value.LocalPortMax,
      LocalPortMin = value.LocalPortMin,
      Encoding = string.IsNullOrEmpty(value.Encoding) ? null : Encoding.GetEncoding(value.Encoding),
      ReceiveBufferSize = value.ReceiveBufferSize,
      SendBufferSize = value.SendBufferSize,
      SendRetryTimeout = value.SendRetryTimeout,
      HttpUserAgent = value.HttpUserAgent,
      BypassProxyOnLocal = value.BypassProxyOnLocal,
      BypassList = value.BypassList?.ToArray(),
    };

    public static ISftpProxySettings FromDc(this SftpProxySettingsDc value) => FromDcImpl(value ?? new());

    private static ISftpProxySettings FromDcImpl(this SftpProxySettingsDc value) => new SftpProxySettings
    {
      ProxyType = value.ProxyType,
      Host = value.Host ?? string.Empty,
      Port = value.Port ?? default,
      AuthenticationMethod = value.AuthenticationMethod,
      UserName = value.UserName,
      Password = value.Password,
      Domain = value.Domain,
      LocalPortMax = value.LocalPortMax,
      LocalPortMin = value.LocalPortMin,
      Encoding = string.IsNullOrEmpty(value.Encoding) ? null : Encoding.GetEncoding(value.Encoding),
      ReceiveBufferSize = value.ReceiveBufferSize,
      SendBufferSize = value.SendBufferSize,
      SendRetryTimeout = value.SendRetryTimeout,
      HttpUserAgent = value.HttpUserAgent,
      BypassProxyOnLocal = value.BypassProxyOnLocal,
      BypassList = value.BypassList?.ToArray(),
    };

    /// <summary>
    /// Unlike FromDc, this has no null guard. Encoding is stored by its WebName, so a contract that
    /// names "UTF-8" comes back as "utf-8" after a round trip.
    /// </summary>
    public static FtpProxySettingsDc ToDc(this IFtpProxySettings value) => new FtpProxySettingsDc
    {
      ProxyType = value.ProxyType,
      Host = value.Host,
      AuthenticationMethod = value.AuthenticationMethod,
      Port = value.Port,
      UserName = value.UserName,
      Password = value.Password,
      Domain = value.Domain,
      LocalPortMax = value.LocalPortMax,
      LocalPortMin = value.LocalPortMin,
      Encoding = value.Encoding?.WebName,
      ReceiveBufferSize = value.ReceiveBufferSize,
      SendBufferSize = value.SendBufferSize,
      SendRetryTimeout = value.SendRetryTimeout,
      HttpUserAgent = value.HttpUserAgent,
      BypassProxyOnLocal = value.BypassProxyOnLocal,
      BypassList = value.BypassList?.ToArray(),
    };

    /// <summary>
    /// Mirrors the FTP writer field for field; Host and Port are written back as held, including an
    /// empty Host produced when reading.
    /// </summary>
    public static SftpProxySettingsDc ToDc(this ISftpProxySettings value) => new SftpProxySettingsDc
    {
      ProxyType = value.ProxyType,
      Host = value.Host,
      AuthenticationMethod = value.AuthenticationMethod,
      Port = value.Port,
      UserName = value.UserName,
      Password = value.Password,
      Domain = value.Domain,
      LocalPortMax = value.LocalPortMax,
      LocalPortMin = value.LocalPortMin,
      Encoding = value.Encoding?.WebName,
      ReceiveBufferSize = value.ReceiveBufferSize,
      SendBufferSize = value.SendBufferSize,
      SendRetryTimeout = value.SendRetryTimeout,
      HttpUserAgent = value.HttpUserAgent,
      BypassProxyOnLocal = value.BypassProxyOnLocal,
      BypassList = value.BypassList?.ToArray(),
    };
  }
}
