/*
 * Defines the proxy settings used for FTP connections, with the FTP-specific proxy type and
 * authentication enums.
 */
using Tortevik.SqlBak3.Common.Net;

namespace Tortevik.SqlBak3.App.Common.Settings;

public class FtpProxySettings : RebexProxySettings<FtpProxyTypeEnum, FtpProxyAuthenticationMethodEnum>, IFtpProxySettings
{
}
