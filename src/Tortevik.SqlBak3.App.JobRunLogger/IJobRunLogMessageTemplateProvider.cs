/*
 * Looks up a message template by id and culture, returning null when none exists.
 */
using System.Globalization;

namespace Tortevik.SqlBak3.App.JobRunLogger;

public interface IJobRunLogMessageTemplateProvider
{
    string? GetMessageTemplate(string messageTemplateId, CultureInfo culture);
}
