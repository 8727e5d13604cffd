/*
 * Builds links to product, support and account pages, and to a given agent, job or job run.
 */
namespace Tortevik.SqlBak3.App.Common;

public interface ISqlBakAppUrlBuilder
{
    string GetProductUrl();
    string GetSupportUrl();
    string GetAccountUrl();

    string GetAgentUrl(string agentGlobalId);
    string GetJobUrl(string jobGlobalId);
    string GetJobRunUrl(string jobRunGlobalId);

}
