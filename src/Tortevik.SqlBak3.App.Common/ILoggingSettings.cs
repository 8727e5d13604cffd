/*
 * Exposes the logging configuration: the minimum level and an optional folder.
 */
using Microsoft.Extensions.Logging;

namespace Tortevik.SqlBak3.App.Common;

public interface ILoggingSettings
{
    LogLevel Level { get; }

    string? Folder { get; }
}
