/*
 * Turns a named parameter's raw string value into the text to display.
 */
namespace Tortevik.SqlBak3.App.JobRunLogger;

public interface IJobRunLogParameterValueFormatter
{
    string Format(string parameterName, string parameterValue);
}
