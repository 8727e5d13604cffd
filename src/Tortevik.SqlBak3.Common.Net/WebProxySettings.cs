/*
 * Defines how a web proxy is chosen: none, the system default or a custom one. The defaults use no
 * proxy, bypass it for local addresses and use default credentials.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Net.WebProxyTypeEnumDefs;

namespace Tortevik.SqlBak3.Common.Net;

[EnumName(EnumName)]
public enum WebProxyTypeEnum : short
{
    [EnumMember(Value = None_EnumMember)]
    None = 0,
    
    [EnumMember(Value = SystemDefault_EnumMember)]
    SystemDefault = 1,
    
    [EnumMember(Value = Custom_EnumMember)]
    Custom = 2
}

public static class WebProxyTypeEnumDefs
{
    public const string EnumName = "WPT";
    
    public const string None_EnumMember = "none";
    public const string SystemDefault_EnumMember = "system_default";
    public const string Custom_EnumMember = "custom";
}

public static class WebProxyDefaults
{
    /// <summary>
    /// None is 0, so this default matches an unset field.
    /// </summary>
    public const WebProxyTypeEnum ProxyType = WebProxyTypeEnum.None;

    public const bool BypassProxyOnLocal = true;
    public const bool UseDefaultCredentials = true;
}
