/*
 * Defines the settings shared by every job as read from JSON. The "type" property, matched without
 * regard to case, picks the backup, restore or maintenance subclass. The base constructor records
 * the job type for that subclass. Validate checks the optional id, the notifications and the event
 * handler lists, and tags each result with a JSON path built from the same property-name constants
 * used for serialization.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Factory;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Notification;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.Utils;
using Tortevik.Utils.Json;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.MaintenanceJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC;

[JsonKnownType(typeof(BackupJobSettingsDc), "backup", "")]
[JsonKnownType(typeof(RestoreJobSettingsDc), "restore")]
[JsonKnownType(typeof(MaintenanceJobSettingsDc), "maintenance")]
[JsonPolymorphicConverter("type", IgnoreCase = true)]
internal abstract class AbstractJobSettingsDc : IValidatableJson
{
    /// <summary>
    /// Property names are constants so the serialization attributes and the validation paths below
    /// use the same text; renaming one changes both.
    /// </summary>
    public const string JobId_JsonProperty = "id";
    public const string CustomName_JsonProperty = "name";
    public const string TempFolder_JsonProperty = "temp_folder";
    public const string SuccessNotification_JsonProperty = "success_notification";
    public const string FailureNotification_JsonProperty = "failure_notification";
    public const string AfterJobStartedEventHandlers_JsonProperty = "after_job_started";
    public const string BeforeJobFinishedEventHandlers_JsonProperty = "before_job_finished";
    public const string Sources_JsonProperty = "sources";
    public const string Storages_JsonProperty = "storages";

    protected AbstractJobSettingsDc()
    {
        // GetType() returns the runtime subclass even inside the base constructor, so each
        // concrete class gets the job type the factory maps to it.
        JobType = JobSettingsFactory.GetJobType(GetType());
    }

    /// <summary>
    /// Ignored by JSON because it comes from the concrete class, not from the input.
    /// </summary>
    [JsonIgnore]
    public JobTypeEnum JobType { get; }

    [JsonPropertyName(JobId_JsonProperty)]
    public string? JobId { get; init; }

    [JsonPropertyName(CustomName_JsonProperty)]
    public string? CustomName { get; init; }

    [JsonPropertyName(TempFolder_JsonProperty)]
    public string? WorkingFolder { get; init; }

    [JsonPropertyName(SuccessNotification_JsonProperty)]
    public NotificationSettingsDc? SuccessNotification { get; init; }

    [JsonPropertyName(FailureNotification_JsonProperty)]
    public NotificationSettingsDc? FailureNotification { get; init; }

    [JsonPropertyName(AfterJobStartedEventHandlers_JsonProperty)]
    public AbstractEventHandlerSettingsDc[]? AfterJobStartedEventHandlers { get; init; }

    [JsonPropertyName(BeforeJobFinishedEventHandlers_JsonProperty)]
    public AbstractEventHandlerSettingsDc[]? BeforeJobFinishedEventHandlers { get; init; }

    /// <summary>
    /// This is a lazy iterator, so no check runs until the caller enumerates. Results come out in
    /// this order: id, success notification, failure notification, start handlers, finish handlers.
    /// Subclasses can override it to add their own checks.
    /// </summary>
    public virtual IEnumerable<JsonValidationResult> Validate(string path)
    {
        // Members that are not set are skipped rather than reported, so settings with none of them
        // set produce no results here.
        if (JobId != null)
        {
            foreach (var vr in DcValidationHelper.ValidateCustomId(JobId, path, JobId_JsonProperty))
            {
                yield return vr;
            }
        }

        if (SuccessNotification != null)
        {
            // The child path is the parent path plus the property name, so an error inside the
            // notification points at its JSON location.
            foreach (var vr in SuccessNotification.Validate(JsonValidationHelper.CombineJsonPath(path, SuccessNotification_JsonProperty)))
            {
                yield return vr;
            }
        }

        if (FailureNotification != null)
        {
            foreach (var vr in FailureNotification.Validate(JsonValidationHelper.CombineJsonPath(path, FailureNotification_JsonProperty)))
            {
                yield return vr;
            }
        }

        // Null and zero-length arrays are both skipped; each list is passed with its own event
        // type and property name.
        if (!AfterJobStartedEventHandlers.IsNullOrEmpty())
        {
            var vrs = DcValidationHelper.ValidateEventHandlers(AfterJobStartedEventHandlers!, JobRunEventTypeEnum.AfterJobStarted, null, path, AfterJobStartedEventHandlers_JsonProperty);
            foreach (var vr in vrs)
            {
                yield return vr;
            }
        }
        
        if (!BeforeJobFinishedEventHandlers.IsNullOrEmpty())
        {
            var vrs = DcValidationHelper.ValidateEventHandlers(BeforeJobFinishedEventHandlers!, JobRunEventTypeEnum.BeforeJobFinished, null, path, BeforeJobFinishedEventHandlers_JsonProperty);
            foreach (var vr in vrs)
            {
                yield return vr;
            }
        }
    }
}
