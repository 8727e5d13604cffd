using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Tortevik.SqlBak3.Common.Data;

[PublicAPI]
public static partial class DataDefs {
    // This is thanks to Microsoft: https://learn.microsoft.com/en-us/answers/questions/158515/what-is-the-longest-email-address-possi.html,
    // so that I don't need to make even the smallest fields unnecessarily large.
    public const int EmailAddress_MaxLength = 256;

    // The smallest common ULID byte length used as GlobalId datatype. Possible choices:
    // CHAR(26) - 26 bytes;
    // RAW(16) - 16 bytes;
    // BINARY(16) - 16 bytes;
    // UNIQUEIDENTIFIER - 16 bytes.
    public const int GlobalId_Length = 26;
    
    // All possible JobRunLogMessageId values, which are written to the database, have a maximum length of 22 bytes.
    // I'm using 64 bytes instead of 22 to align to other min length values.
    public const int JobRunLogMessageId_MaxLength = 64; // Originally 22.
    
    // Length count is limited mainly by command line: https://learn.microsoft.com/en-us/troubleshoot/windows-client/shell-experience/maximum-length-content-path
    public static readonly Regex AccountNameRegex = GetAccountNameRegex();
    public const int AccountName_MinLength = 1; // {1,}
    /// <summary>
    /// The pattern below does not read this constant; change its quantifiers together with it.
    /// </summary>
    public const int AccountName_MaxLength = 128; // {0,127}
    /// <summary>
    /// One non-whitespace character, up to 126 of any, then one non-whitespace: 1 + 126 + 1 = 128.
    /// The second branch admits a single character. Singleline lets the dot match line breaks.
    /// </summary>
    [GeneratedRegex(@"^\S(.{0,126}\S|\S{0,127})$", RegexOptions.Singleline)]
    private static partial Regex GetAccountNameRegex();
    
    // Length count is limited mainly by command line: https://learn.microsoft.com/en-us/troubleshoot/windows-client/shell-experience/maximum-length-content-path
    public const int AccountCompany_MaxLength = 512; // {0,511}
    
    // Length count is limited mainly by command line: https://learn.microsoft.com/en-us/troubleshoot/windows-client/shell-experience/maximum-length-content-path
    public static readonly Regex JobNameRegex = GetJobNameRegex();
    public const int JobName_MinLength = 1; // {1,}
    /// <summary>
    /// Keep in step with the quantifiers of the pattern below.
    /// </summary>
    public const int JobName_MaxLength = 128; // {0,127}
    /// <summary>
    /// Same shape as the account name pattern, 128 characters at most.
    /// </summary>
    [GeneratedRegex(@"^\S(.{0,126}\S|\S{0,127})$", RegexOptions.Singleline)]
    private static partial Regex GetJobNameRegex();
    
    // Length count is limited mainly by command line: https://learn.microsoft.com/en-us/troubleshoot/windows-client/shell-experience/maximum-length-content-path
    public static readonly Regex AgentNameRegex = GetAgentNameRegex();
    public const int AgentName_MinLength = 1; // {1,}
    /// <summary>
    /// Keep in step with the quantifiers of the pattern below.
    /// </summary>
    public const int AgentName_MaxLength = 128; // {0,127}
    /// <summary>
    /// Same shape as the account name pattern, 128 characters at most.
    /// </summary>
    [GeneratedRegex(@"^\S(.{0,126}\S|\S{0,127})$", RegexOptions.Singleline)]
    private static partial Regex GetAgentNameRegex();
    
    // Length count is limited mainly by command line: https://learn.microsoft.com/en-us/troubleshoot/windows-client/shell-experience/maximum-length-content-path
    public static readonly Regex SourceNameRegex = GetSourceNameRegex();
    public const int SourceName_MinLength = 1; // {1,}
    /// <summary>
    /// Keep in step with the quantifiers of the pattern below.
    /// </summary>
    public const int SourceName_MaxLength = 256; // {0,255}
    /// <summary>
    /// Same shape widened to 1 + 254 + 1 = 256 characters.
    /// </summary>
    [GeneratedRegex(@"^\S(.{0,254}\S|\S{0,255})$", RegexOptions.Singleline)]
    private static partial Regex GetSourceNameRegex();
    
    // Length count is limited mainly by command line: https://learn.microsoft.com/en-us/troubleshoot/windows-client/shell-experience/maximum-length-content-path
    public static readonly Regex StorageNameRegex = GetStorageNameRegex();
    public const int StorageName_MinLength = 1; // {1,}
    /// <summary>
    /// Keep in step with the quantifiers of the pattern below.
    /// </summary>
    public const int StorageName_MaxLength = 256; // {0,255}
    /// <summary>
    /// Same shape widened to 1 + 254 + 1 = 256 characters.
    /// </summary>
    [GeneratedRegex(@"^\S(.{0,254}\S|\S{0,255})$", RegexOptions.Singleline)]
    private static partial Regex GetStorageNameRegex();
    
    // Length count is limited mainly by command line: https://learn.microsoft.com/en-us/troubleshoot/windows-client/shell-experience/maximum-length-content-path
    public static readonly Regex NotificationChannelNameRegex = GetNotificationChannelNameRegex();
    public const int NotificationChannelName_MinLength = 1; // {1,}
    /// <summary>
    /// Keep in step with the quantifiers of the pattern below.
    /// </summary>
    public const int NotificationChannelName_MaxLength = 256; // {0,255}
    /// <summary>
    /// Same shape widened to 1 + 254 + 1 = 256 characters.
    /// </summary>
    [GeneratedRegex(@"^\S(.{0,254}\S|\S{0,255})$", RegexOptions.Singleline)]
    private static partial Regex GetNotificationChannelNameRegex();
    
    // All possible JobRunLogParameterName values, which are written to the database, have a maximum length of 21 bytes.
    // I'm using 64 bytes instead of 21 to align to other min length values.
    public const int JobRunLogParameterName_MaxLength = 64; // Originally 21.
}
