/*
 * Turns the JSON SSH tunnel contract into SshTunnelSettings, in one direction only. The SSH server
 * host, the user name and the tunnel remote host are required. The first of them that is null, in
 * initializer order, throws a NullReferenceException that names it, such as "SshServerHost is
 * null." The private key passes through SshUtils.ReadPrivateKey, and the other fields are copied
 * as they are.
 */
using Tortevik.Ssh.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Network;
using Tortevik.SqlBak3.App.SqlBakCli.Utils;
using System;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils
{
  internal static class SshTunnelSettingsExtension
  {
    public static SshTunnelSettings ToCommonSettings(this SshTunnelSettingsDc dc) => new SshTunnelSettings
    {
      SshServerHostName = dc.SshServerHost ?? throw new NullReferenceException($"{nameof(dc.SshServerHost)} is null."),
      SshServerPort = dc.SshServerPort,
      SshServerUserName = dc.SshServerUserName ?? throw new NullReferenceException($"{nameof(dc.SshServerUserName)} is null."),
      SshServerAuthenticationMethod = dc.SshServerAuthenticationMethod,
      SshServerUserPassword = dc.SshServerUserPassword,
      SshServerUserPrivateKeyData = SshUtils.ReadPrivateKey(dc.SshServerUserPrivateKey),
      SshServerUserPrivateKeyPassword = dc.SshServerUserPrivateKeyPassword,
      SshServerFingerprint = dc.SshServerFingerprint,
      TunnelLocalPort = dc.TunnelLocalPort,
      TunnelRemoteHostName = dc.TunnelRemoteHost ?? throw new NullReferenceException($"{nameof(dc.TunnelRemoteHost)} is null."),
      TunnelRemotePort = dc.TunnelRemotePort,
    };
  }
}
