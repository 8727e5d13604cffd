/*
 * Default SSH settings: server port 22, password authentication and tunnel local port 0.
 */
using Tortevik.Ssh.Common;

namespace Tortevik.SqlBak3.Common.Net;

public static class SshSettingsDefaults
{
    public const int SshServerPort = 22;
    public const SshServerAuthenticationMethodEnum SshServerAuthenticationMethod = SshServerAuthenticationMethodEnum.Password;
    public const int TunnelLocalPort = 0;
}
