/*
 * Holds the default log level for the app, set to Information.
 */
using Microsoft.Extensions.Logging;

namespace Tortevik.SqlBak3.App.Common.Settings;

public static class LoggingDefaults
{
    public const LogLevel Level = LogLevel.Information;
}
