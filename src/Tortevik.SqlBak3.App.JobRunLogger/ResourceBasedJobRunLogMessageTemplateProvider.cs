/*
 * Returns the template from the first resource manager, in the given order, that has a string for
 * the id and culture, or null when none does.
 */
using System.Globalization;
using System.Resources;

namespace Tortevik.SqlBak3.App.JobRunLogger;

public class ResourceBasedJobRunLogMessageTemplateProvider : IJobRunLogMessageTemplateProvider
{
    private readonly IEnumerable<ResourceManager> _resourceManagers;

    public ResourceBasedJobRunLogMessageTemplateProvider(IEnumerable<ResourceManager> resourceManagers)
    {
        // Copied once, so later changes to the caller's sequence are ignored.
        _resourceManagers = resourceManagers.ToArray();
    }

    public string? GetMessageTemplate(string messageTmplateId, CultureInfo culture)
        => _resourceManagers
            .Select(p => p.GetString(messageTmplateId, culture))
            .Where(p => p != null)
            .FirstOrDefault()
        ;
}
