/*
 * Flat payload naming a job run, its start time and its expected duration. Unlike the run reports
 * it has no logs, outcome or finish time, and every property is required.
 */
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.Notification.Common.Models
{
    public class JobRunsTooLongNotificationModel : BaseNotificationModel
    {
        public required string JobName { get; init; }
        public required JobTypeEnum JobType { get; init; }
        public required string JobId { get; init; }
        public required string JobRunId { get; init; }
        public required DateTime StartedAt { get; init; }
        public required int ExpectedDuration { get; init; }
    }
}
