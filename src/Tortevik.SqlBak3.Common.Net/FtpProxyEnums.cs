/*
 * Defines the FTP proxy types and proxy authentication methods as short-backed enums, with their
 * strings held in matching Defs classes. Both Defs classes declare an EnumName constant and both
 * are imported with using static. For that reason the EnumName attributes qualify the class name,
 * because a bare EnumName would be ambiguous.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Net.FtpProxyAuthenticationMethodEnumDefs;
using static Tortevik.SqlBak3.Common.Net.FtpProxyTypeEnumDefs;

namespace Tortevik.SqlBak3.Common.Net;

[EnumName(FtpProxyAuthenticationMethodEnumDefs.EnumName)]
public enum FtpProxyAuthenticationMethodEnum : short
{
    /// <summary>
    /// Basic is 0, so an unset authentication method reads as Basic, which is also the
    /// RebexProxyDefaults choice.
    /// </summary>
    [EnumMember(Value = Basic_EnumMember)]
    Basic = 0,
    
    [EnumMember(Value = Ntlm_EnumMember)]
    Ntlm = 1,

    [EnumMember(Value = Digest_EnumMember)]
    Digest = 2
}

public static class FtpProxyAuthenticationMethodEnumDefs
{
    public const string EnumName = "FTP_PAM";
    
    public const string Basic_EnumMember = "basic";
    public const string Ntlm_EnumMember = "ntlm";
    public const string Digest_EnumMember = "digest";
}


[EnumName(FtpProxyTypeEnumDefs.EnumName)]
public enum FtpProxyTypeEnum : short
{
    /// <summary>
    /// None is 0, matching both an unset field and RebexProxyDefaults.FtpProxyType.
    /// </summary>
    [EnumMember(Value = None_EnumMember)]
    None = 0,
    
    [EnumMember(Value = Socks4_EnumMember)]
    Socks4 = 1,
    
    [EnumMember(Value = Socks4a_EnumMember)]
    Socks4a = 2,
    
    [EnumMember(Value = Socks5_EnumMember)]
    Socks5 = 3,
    
    [EnumMember(Value = HttpConnect_EnumMember)]
    HttpConnect = 4,
    
    /// <summary>
    /// FtpSite through FtpDoubleLogin, numbered 5 to 8, have no counterpart in SftpProxyTypeEnum,
    /// which ends at HttpConnect = 4.
    /// </summary>
    [EnumMember(Value = FtpSite_EnumMember)]
    FtpSite = 5,
    
    [EnumMember(Value = FtpUser_EnumMember)]
    FtpUser = 6,
    
    [EnumMember(Value = FtpOpen_EnumMember)]
    FtpOpen = 7,
    
    [EnumMember(Value = FtpDoubleLogin_EnumMember)]
    FtpDoubleLogin = 8
}

public static class FtpProxyTypeEnumDefs
{
    public const string EnumName = "FTP_PT";
    
    public const string None_EnumMember = "none";
    public const string Socks4_EnumMember = "socks4";
    public const string Socks4a_EnumMember = "socks4a";
    public const string Socks5_EnumMember = "socks5";
    public const string HttpConnect_EnumMember = "http_connect";
    public const string FtpSite_EnumMember = "ftp_site";
    public const string FtpUser_EnumMember = "ftp_user";
    public const string FtpOpen_EnumMember = "ftp_open";
    public const string FtpDoubleLogin_EnumMember = "ftp_double_login";
}
