using System.Diagnostics;

namespace Tortevik.SqlBak3.App.JobRunLogger;

/// <summary>
/// Prints each record as a line "time level message"; a rewritten record (a progress bar) is printed again with its new values.
/// </summary>
internal sealed class JobRunLogConsoleWriter(IJobRunLogConsoleWriterOptions options) : IJobRunLogWriter
{
    private readonly object _lock = new();

    public Task WriteAsync(IJobRunLogRecord logRecord, CancellationToken cancellationToken = default)
    {
        var prefix = $"{logRecord.Timestamp.ToLocalTime().ToString(options.DateTimeFormat)} {logRecord.LogLevel,-7} ";
        // Line endings are first reduced to "\n" so continuation lines can be indented by the
        // prefix width. With the default format the prefix is 19 + 1 + 7 + 1 = 28 characters,
        // because the level is padded to 7.
        var message = logRecord.GetMessage(options.MessageTemplateProvider, options.ParameterValueFormatter).ReplaceLineEndings("\n");
        if (options.ShiftNewLines)
        {
            message = message.Replace("\n", "\n" + new string(' ', prefix.Length));
        }
        // ReplaceLineEndings() turns the "\n" back into the platform newline.
        var line = prefix + message.ReplaceLineEndings();

        // Serializes console output so lines from parallel writes do not interleave.
        lock (_lock)
        {
            Console.Out.WriteLine(line);
        }
        if (options.RepeatToDebug)
        {
            Debug.WriteLine(line);
        }
        return Task.CompletedTask;
    }
}
