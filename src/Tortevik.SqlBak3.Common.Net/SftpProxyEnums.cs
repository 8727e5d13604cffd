/*
 * Defines the SFTP proxy types and proxy authentication methods. They repeat the FTP numbers for
 * the shared members: Basic 0, Ntlm 1, Digest 2, and None 0 through HttpConnect 4. They use their
 * own EnumName strings. As in the FTP enums, EnumName is qualified because both statically
 * imported Defs classes declare it.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Net.SftpProxyAuthenticationMethodEnumDefs;
using static Tortevik.SqlBak3.Common.Net.SftpProxyTypeEnumDefs;

namespace Tortevik.SqlBak3.Common.Net;


/// <summary>
/// Proxy authentication method.
/// </summary>
[EnumName(SftpProxyAuthenticationMethodEnumDefs.EnumName)]
public enum SftpProxyAuthenticationMethodEnum : short
{
    [EnumMember(Value = Basic_EnumMember)]
    Basic = 0,
    
    [EnumMember(Value = Ntlm_EnumMember)]
    Ntlm = 1,

    [EnumMember(Value = Digest_EnumMember)]
    Digest = 2
}


public static class SftpProxyAuthenticationMethodEnumDefs
{
    public const string EnumName = "SFTP_PAM";
    
    public const string Basic_EnumMember = "basic";
    public const string Ntlm_EnumMember = "ntlm";
    public const string Digest_EnumMember = "digest";
}


/// <summary>
/// Values 0 to 4 match the same-named FtpProxyTypeEnum members, so casting one to the other within
/// that range keeps the name. There is no member above 4.
/// </summary>
[EnumName(SftpProxyTypeEnumDefs.EnumName)]
public enum SftpProxyTypeEnum : short
{
    [EnumMember(Value = None_EnumMember)]
    None = 0,
    
    [EnumMember(Value = Socks4_EnumMember)]
    Socks4 = 1,
    
    [EnumMember(Value = Socks4a_EnumMember)]
    Socks4a = 2,
    
    [EnumMember(Value = Socks5_EnumMember)]
    Socks5 = 3,
    
    [EnumMember(Value = HttpConnect_EnumMember)]
    HttpConnect = 4
}


public static class SftpProxyTypeEnumDefs
{
    public const string EnumName = "SFTP_PT";
    
    public const string None_EnumMember = "none";
    public const string Socks4_EnumMember = "socks4";
    public const string Socks4a_EnumMember = "socks4a";
    public const string Socks5_EnumMember = "socks5";
    public const string HttpConnect_EnumMember = "http_connect";
}
