namespace Tortevik.SqlBak3.Common.Net;

/// <summary>
/// Binds the shared Rebex proxy settings to the SFTP proxy and authentication enums.
/// </summary>
public interface ISftpProxySettings : IRebexProxySettings<SftpProxyTypeEnum, SftpProxyAuthenticationMethodEnum>
{
}
