using System.Globalization;
using System.Text.RegularExpressions;

namespace Tortevik.SqlBak3.App.JobRunLogger;

public static partial class JobRunLogRecordExtension
{
    [GeneratedRegex(@"\{(\d+)\}")]
    private static partial Regex GetPlaceholderRegex();

    /// <summary>
    /// The record's message: its template with the placeholder {i} replaced by the i-th parameter, in the order the parameters were written.
    /// A placeholder without a parameter stays empty; a message without a template is its id followed by the parameter values.
    /// </summary>
    public static string GetMessage(this IJobRunLogRecord logRecord, IJobRunLogMessageTemplateProvider? messageTemplateProvider, IJobRunLogParameterValueFormatter parameterValueFormatter)
    {
        var values = new List<string>();
        foreach (var parameter in logRecord.Parameters)
        {
            values.Add(parameterValueFormatter.Format(parameter.Key, parameter.Value));
        }
        // Placeholders count from 0 in parameter order. With values "a" and "b", "Copied {0} to
        // {1}" gives "Copied a to b", and {2} becomes empty. Without a template the result is "id;
        // a; b".
        var template = messageTemplateProvider?.GetMessageTemplate(logRecord.MessageId, CultureInfo.CurrentUICulture);

        return template == null
            ? string.Join("; ", values.Prepend(logRecord.MessageId))
            : GetPlaceholderRegex().Replace(template, m => int.Parse(m.Groups[1].Value) is var i && i < values.Count ? values[i] : string.Empty);
    }
}
