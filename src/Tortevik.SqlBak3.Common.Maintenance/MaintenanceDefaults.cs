/*
 * Default maintenance handler settings: ContinueOnError off and Timeout 0.
 */
namespace Tortevik.SqlBak3.Common.Maintenance;

public static class MaintenanceDefaults
{
    public static class MaintenanceHandlerDefaults
    {
        public const bool ContinueOnError = false;

        public const int Timeout = 0;
    }
}
