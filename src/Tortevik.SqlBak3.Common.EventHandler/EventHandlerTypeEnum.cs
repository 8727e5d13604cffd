/*
 * Declares the event handler kinds, a shell script or a source script, stored as short with
 * Unknown at zero. Each kind is tagged through EnumLink with the job run events and source types
 * it is paired with. EnumMember gives each value its serialized string from the Defs constants.
 */
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.EventHandler.EventHandlerTypeEnumDefs;

namespace Tortevik.SqlBak3.Common.EventHandler;

/// <summary>
/// EnumName resolves through the using static directive to EventHandlerTypeEnumDefs.EnumName.
/// </summary>
[EnumName(EnumName)]
public enum EventHandlerTypeEnum : short
{
    [EnumMember(Value = Unknown_EnumMember)]
    Unknown = 0,

    /// <summary>
    /// ShellScript links to all seven JobRunEventTypeEnum members. SourceScript below leaves out
    /// AfterJobStarted, BeforeJobFinished and AfterUploadsFinished. Both link MsSql, MySql and
    /// PgSql, and neither links SourceTypeEnum.Unknown.
    /// </summary>
    [EnumLink(typeof(JobRunEventTypeEnum), JobRunEventTypeEnum.AfterJobStarted)]
    [EnumLink(typeof(JobRunEventTypeEnum), JobRunEventTypeEnum.BeforeJobFinished)]
    [EnumLink(typeof(JobRunEventTypeEnum), JobRunEventTypeEnum.BeforeBackupStarted)]
    [EnumLink(typeof(JobRunEventTypeEnum), JobRunEventTypeEnum.AfterBackupFinished)]
    [EnumLink(typeof(JobRunEventTypeEnum), JobRunEventTypeEnum.AfterUploadsFinished)]
    [EnumLink(typeof(JobRunEventTypeEnum), JobRunEventTypeEnum.BeforeRestoreStarted)]
    [EnumLink(typeof(JobRunEventTypeEnum), JobRunEventTypeEnum.AfterRestoreFinished)]
    [EnumLink(typeof(Tortevik.SqlBak3.Common.Source.SourceTypeEnum), Tortevik.SqlBak3.Common.Source.SourceTypeEnum.MsSql)]
    [EnumLink(typeof(Tortevik.SqlBak3.Common.Source.SourceTypeEnum), Tortevik.SqlBak3.Common.Source.SourceTypeEnum.MySql)]
    [EnumLink(typeof(Tortevik.SqlBak3.Common.Source.SourceTypeEnum), Tortevik.SqlBak3.Common.Source.SourceTypeEnum.PgSql)]
    [EnumMember(Value = ShellScript_EnumMember)]
    ShellScript = 1,

    [EnumLink(typeof(JobRunEventTypeEnum), JobRunEventTypeEnum.BeforeBackupStarted)]
    [EnumLink(typeof(JobRunEventTypeEnum), JobRunEventTypeEnum.AfterBackupFinished)]
    [EnumLink(typeof(JobRunEventTypeEnum), JobRunEventTypeEnum.BeforeRestoreStarted)]
    [EnumLink(typeof(JobRunEventTypeEnum), JobRunEventTypeEnum.AfterRestoreFinished)]
    [EnumLink(typeof(Tortevik.SqlBak3.Common.Source.SourceTypeEnum), Tortevik.SqlBak3.Common.Source.SourceTypeEnum.MsSql)]
    [EnumLink(typeof(Tortevik.SqlBak3.Common.Source.SourceTypeEnum), Tortevik.SqlBak3.Common.Source.SourceTypeEnum.MySql)]
    [EnumLink(typeof(Tortevik.SqlBak3.Common.Source.SourceTypeEnum), Tortevik.SqlBak3.Common.Source.SourceTypeEnum.PgSql)]
    [EnumMember(Value = SourceScript_EnumMember)]
    SourceScript = 2
}

/// <summary>
/// These are const because attribute arguments such as EnumName and EnumMember Value must be
/// compile-time constants.
/// </summary>
public static class EventHandlerTypeEnumDefs
{
    public const string EnumName = "EHT";
    
    public const string Unknown_EnumMember = "unknown";
    public const string ShellScript_EnumMember = "shell_script";
    public const string SourceScript_EnumMember = "source_script";
}
