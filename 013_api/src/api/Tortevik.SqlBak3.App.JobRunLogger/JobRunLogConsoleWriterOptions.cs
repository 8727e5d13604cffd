namespace Tortevik.SqlBak3.App.JobRunLogger;

public interface IJobRunLogConsoleWriterOptions
{
    IJobRunLogMessageTemplateProvider? MessageTemplateProvider { get; }
    IJobRunLogParameterValueFormatter ParameterValueFormatter { get; }
    string DateTimeFormat { get; }
    bool RepeatToDebug { get; }
    bool ShiftNewLines { get; }
}
