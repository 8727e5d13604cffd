/*
 * Exposes a notification about a job run that is taking too long to email templates. It reads the
 * job identity, start time and expected duration straight from the wrapped notification model. The
 * subject is formatted from the job name.
 */
using System;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Notification.Email.Models;

public class JobRunsTooLongEmailModel : BaseEmailModel
{
    private readonly JobRunsTooLongNotificationModel _notificationModel;

    public JobRunsTooLongEmailModel(JobRunsTooLongNotificationModel notificationModel)
    {
        _notificationModel = notificationModel;
    }

    public override bool RecipientDepended => false;

    public override string Subject => string.Format(EmailStrings.Subject_JobRunsTooLongEmail1, JobName);

    public string JobName => _notificationModel.JobName;

    public JobTypeEnum JobType => _notificationModel.JobType;

    /// <summary>
    /// Relies on the job type having a display name; the null-forgiving operator does not check
    /// this at runtime.
    /// </summary>
    public string JobTypeName => JobType.GetDisplayName()!;

    public string JobId => _notificationModel.JobId;

    public string JobRunId => _notificationModel.JobRunId;

    public DateTime StartedAt => _notificationModel.StartedAt;

    public int ExpectedDuration => _notificationModel.ExpectedDuration;
}
