/*
 * Defines the run-backup command, which adds a backup kind and a copy-only switch to the shared
 * job-run arguments. GetArgs passes both on under fixed keys, and the backup kind text is parsed
 * by BackupKindValueParser.
 */
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Parsers;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli;

/// <summary>
/// Runs backup job.
/// </summary>
[CliCommand("run-backup", Converter = typeof(RunJobCommandConverter), HelpIndex = 0,
    ResourceType = typeof(CliStrings),
    DisplayName = nameof(CliStrings.RunBackupJob_Cmd_DisplayName),
    Description = nameof(CliStrings.RunBackupJob_Cmd_Description2))]
internal class RunBackupJobCommand : AbstractJobRunCommand<BackupJobSettingsDc>
{
    /// <summary>
    /// backup-type
    /// </summary>
    /// <code>--backup-type <split-diff_with_full|split-full|copy-full|split-diff|split-tran|split-diff-tran></code>
    [CliArgument(new[] { "backup-type", "bt" }, Converter = typeof(BackupKindArgConverter)
        , IsRequired = false, ValueParserType = typeof(BackupKindValueParser), HelpIndex = 2,
        ResourceType = typeof(CliStrings),
        DisplayName = nameof(CliStrings.RunBackupJob_Arg_BackupKind_DisplayName2))]
    public BackupKindEnum? BackupKind { get; set; }

    /// <summary>
    /// copy-only
    /// </summary>
    /// <code>[--copy-only|--copy-only true|--copy-only false|--co|--co true|--co false]</code>
    [CliArgument(new[] { "copy-only", "co" }, IsRequired = false, DefaultValue = "true",
        ValueParserType = typeof(BooleanSwitchArgumentValueParser), HelpIndex = 3,
        ResourceType = typeof(CliStrings),
        DisplayName = nameof(CliStrings.RunBackupJob_Arg_CopyOnly_DisplayName))]
    public bool? CopyOnly { get; set; }

    /// <inheritdoc />
    protected override IDictionary<string, object?> GetArgs()
    {
        // Base arguments are gathered first, so the keys set below come last and replace any
        // entries with the same names.
        IDictionary<string, object?> dic = base.GetArgs();
        // An omitted --backup-type falls back to CliDefs.BackupCommand.Defaults.BackupKind.
        dic["backup-type"] = this.BackupKind ?? CliDefs.BackupCommand.Defaults.BackupKind;
        // Stored as a plain bool: only an explicit true gives true, while null (switch absent) and
        // false both give false. The key is is-copy-only, not the argument name copy-only.
        dic["is-copy-only"] = this.CopyOnly == true;

        return dic;
    }
}
