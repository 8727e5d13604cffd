/*
 * Holds the default job type, Backup, as a compile-time constant.
 */
namespace Tortevik.SqlBak3.Common.Jobs;

public static class JobDefaults
{
    public const JobTypeEnum JobType = JobTypeEnum.Backup;
}
