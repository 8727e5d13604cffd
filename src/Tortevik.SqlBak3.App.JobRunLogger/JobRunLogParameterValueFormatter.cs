using System.Globalization;

namespace Tortevik.SqlBak3.App.JobRunLogger;

/// <summary>
/// Shows a stored parameter value: a value naming a resource string ("R_…") becomes that string, the others go through <see cref="JobRunLoggerUtils.ToDisplayParameterValue"/>.
/// </summary>
public class JobRunLogParameterValueFormatter(IJobRunLogMessageTemplateProvider? messageTemplateProvider) : IJobRunLogParameterValueFormatter
{
    public const string ResourceValuePreffix = "R_";

    /// <summary>
    /// A value starting with "R_" and with no provider or no template falls through to generic
    /// display, so the raw id shows. parameterName is not used.
    /// </summary>
    public string Format(string parameterName, string parameterValue) =>
        (parameterValue.StartsWith(ResourceValuePreffix, StringComparison.Ordinal) ? messageTemplateProvider?.GetMessageTemplate(parameterValue, CultureInfo.CurrentUICulture) : null)
        ?? JobRunLoggerUtils.ToDisplayParameterValue(parameterValue, null);
}
