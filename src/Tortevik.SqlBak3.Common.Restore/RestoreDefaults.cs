/*
 * Default restore job setting: prefer the DotNetZip archive engine.
 */
using Tortevik.SqlBak3.Common.Archive;

namespace Tortevik.SqlBak3.Common.Restore;

public static class RestoreDefaults
{
    public static class RestoreJobDefaults
    {
        public const ArchiveEngineEnum PreferredArchiveEngine = ArchiveEngineEnum.DotNetZip;
    }
}
