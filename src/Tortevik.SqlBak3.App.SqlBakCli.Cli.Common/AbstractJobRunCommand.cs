/*
 * Runs one job from a JSON job file for a CLI command. DoRunAsync reads the file name and log
 * level from GetArgs, deserializes the file into T and validates it from the root path "$". It
 * then converts the file with FromDc, builds run parameters for the job type and sets the job-run
 * log level. Last, it runs the IJobRunner keyed by that type, prints each notification result and
 * maps the outcome to an exit code. Bad JSON and validation errors become
 * InvalidOperationException naming the full file path.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Parsers;
using Tortevik.SqlBak3.App.SqlBakCli.DC;
using Tortevik.SqlBak3.App.SqlBakCli.Factory;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;

/// <summary>
/// Runs the job of a job file: reads and validates the file, turns it into job settings and hands them to the job's runner.
/// </summary>
internal abstract class AbstractJobRunCommand<T> : AbstractCliCommand where T : AbstractJobSettingsDc
{
    /// <summary>
    /// job-settings
    /// </summary>
    [CliArgument(new[] { CliDefs.CommonJobCommand.Key_FileName_Full, CliDefs.CommonJobCommand.Key_FileName_Short }, IsRequired = true, HelpIndex = 0,
        ResourceType = typeof(CliStrings), DisplayName = nameof(CliStrings.RunRestoreJob_Arg_JobSettingsFileName_DisplayName))]
    public string JobSettingsFileName { get; set; } = null!;

    /// <summary>
    /// log-level
    /// </summary>
    [CliArgument(new[] { CliDefs.CommonJobCommand.Key_LogLevel_Full, CliDefs.CommonJobCommand.Key_LogLevel_Short }, IsRequired = false, HelpIndex = 1,
        Converter = typeof(LogLevelArgConverter), ValueParserType = typeof(JobLogLevelValueParser),
        ResourceType = typeof(CliStrings), DisplayName = nameof(CliStrings.RunRestoreJob_Arg_LogLevel_DisplayName2))]
    public JobRunLogLevelEnum? LogLevel { get; set; }

    /// <summary>
    /// Virtual so that derived commands can add keys. For backup jobs DoRunAsync reads
    /// "backup-type" and "is-copy-only", and for restore jobs "verify-only". This base set lacks
    /// those keys, so an override must supply them or the indexer throws KeyNotFoundException. The
    /// log level is defaulted here, so its cast below never sees null.
    /// </summary>
    protected virtual IDictionary<string, object?> GetArgs() => new Dictionary<string, object?>
    {
        [CliDefs.CommonJobCommand.Key_FileName_Full] = this.JobSettingsFileName,
        [CliDefs.CommonJobCommand.Key_LogLevel_Full] = this.LogLevel ?? CliDefs.CommonJobCommand.Defaults.JobRunLogLevel,
    };

    /// <inheritdoc />
    protected override async Task<int> DoRunAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        IDictionary<string, object?> args = GetArgs();
        // Made absolute against the current directory, so error messages and the run parameters
        // carry the full path.
        string filePath = Path.GetFullPath((string)args[CliDefs.CommonJobCommand.Key_FileName_Full]!);
        T? dataContract;
        try
        {
            await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // The stream is closed when this block ends, before validation. A file holding only
            // the JSON literal null yields a null contract.
            dataContract = await JsonSerializer.DeserializeAsync<T>(stream, JsonHelper.JsonSerializerOptions, cancellationToken).ConfigureAwait(false);
        }
        catch (JsonException e)
        {
            // e.Path gives the JSON path of the bad token. The inner exception's message is used
            // when there is one.
            throw new InvalidOperationException($"File \"{filePath}\" contains invalid JSON.{Environment.NewLine}{e.Path}: {(e.InnerException ?? e).Message}", e);
        }

        // Each result becomes a "path: message" line. A null contract yields one required-value
        // line, so an empty message means no errors.
        var msg = string.Join(Environment.NewLine, dataContract?.Validate("$").Select(p => $"{p.Path}: {p.ErrorMessage}") ?? ["$: A required value is not specified."]);
        if (msg != string.Empty)
        {
            throw new InvalidOperationException($"File \"{filePath}\" contains invalid JSON.{Environment.NewLine}{msg}");
        }

        // Non-null here: a null contract produced a non-empty message above and threw.
        IJobSettings jobSettings = dataContract!.FromDc();
        string jobRunId = Guid.NewGuid().ToBase32String();
        IJobRunParams jobRunParams = jobSettings.JobType switch
        {
            // The --copy-only switch turns copy-only on; without it the source's own setting holds.
            JobTypeEnum.Backup => new BackupJobRunParams
            {
                JobRunId = jobRunId, JobSettingsFilePath = filePath,
                BackupKind = (BackupKindEnum)args["backup-type"]!, CopyOnly = (bool)args["is-copy-only"]! ? true : null,
            },
            JobTypeEnum.Restore => new RestoreJobRunParams { JobRunId = jobRunId, JobSettingsFilePath = filePath, VerifyOnly = (bool?)args["verify-only"] },
            _ => new JobRunParams { JobRunId = jobRunId, JobSettingsFilePath = filePath },
        };
        // Set before the runner is resolved and run, from the value that GetArgs defaulted.
        serviceProvider.GetRequiredService<IJobRunLoggerFactory>().MinimumLogLevel = (JobRunLogLevelEnum)args[CliDefs.CommonJobCommand.Key_LogLevel_Full]!;

        try
        {
            // Runners are registered keyed by job type in ConfigureServices. A type with no
            // registration makes GetRequiredKeyedService throw InvalidOperationException.
            var jobRun = await serviceProvider.GetRequiredKeyedService<IJobRunner>(jobSettings.JobType)
                .RunAsync(jobSettings, jobRunParams, cancellationToken).ConfigureAwait(false);

            // The results of the job-run notifications (CliStrings.NotificationSuccess_Msg2 / NotificationFailed_Msg2) are printed here.
            foreach (var notification in jobRun.Notifications)
            {
                string type = notification.NotificationType.GetDisplayShortName().ToLowerInvariant();
                // A null IsSuccess counts as failed and prints the failure text.
                await Console.Out.WriteLineAsync(string.Format(notification.IsSuccess == true ? CliStrings.NotificationSuccess_Msg2 : CliStrings.NotificationFailed_Msg2,
                    type, notification.Recipient.GetDisplayName())).ConfigureAwait(false);
                if (notification.IsSuccess != true && !string.IsNullOrEmpty(notification.ErrorMessage))
                {
                    await Console.Error.WriteLineAsync(notification.ErrorMessage).ConfigureAwait(false);
                }
            }
            // A null IsSuccess also maps to JobError.
            return jobRun.IsSuccess == true ? ExitCode.Ok : ExitCode.JobError;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Only a cancellation of this token lands here. An OperationCanceledException from any
            // other source propagates.
            return ExitCode.Cancelled;
        }
    }
}
