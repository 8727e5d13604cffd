namespace Tortevik.SqlBak3.Common.Net;

/// <summary>
/// Binds the shared Rebex proxy settings to the FTP proxy and authentication enums.
/// </summary>
public interface IFtpProxySettings : IRebexProxySettings<FtpProxyTypeEnum, FtpProxyAuthenticationMethodEnum>
{
}
