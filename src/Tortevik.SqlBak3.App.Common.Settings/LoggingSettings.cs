/*
 * Holds logging configuration: the minimum log level and an optional log folder.
 */
using Microsoft.Extensions.Logging;

namespace Tortevik.SqlBak3.App.Common.Settings;

public class LoggingSettings : ILoggingSettings
{
    public LogLevel Level { get; init; }

    public string? Folder { get; init; }
}
