/*
 * Settings read by the console log writer: template lookup, parameter value formatting, timestamp
 * format and two output switches. The default class fixes everything except the template provider,
 * which comes from its constructor.
 */
namespace Tortevik.SqlBak3.App.JobRunLogger;

public interface IJobRunLogConsoleWriterOptions
{
    IJobRunLogMessageTemplateProvider? MessageTemplateProvider { get; }
    IJobRunLogParameterValueFormatter ParameterValueFormatter { get; }
    string DateTimeFormat { get; }
    bool RepeatToDebug { get; }
    bool ShiftNewLines { get; }
}

public class JobRunLogConsoleWriterOptions(IJobRunLogMessageTemplateProvider? messageTemplateProvider = null) : IJobRunLogConsoleWriterOptions
{
    public IJobRunLogMessageTemplateProvider? MessageTemplateProvider { get; } = messageTemplateProvider;
    /// <summary>
    /// Built once at construction around the same provider, which may be null.
    /// </summary>
    public IJobRunLogParameterValueFormatter ParameterValueFormatter { get; } = new JobRunLogParameterValueFormatter(messageTemplateProvider);
    public string DateTimeFormat => "yyyy-MM-dd HH:mm:ss";
    public bool RepeatToDebug => false;
    public bool ShiftNewLines => true;
}
