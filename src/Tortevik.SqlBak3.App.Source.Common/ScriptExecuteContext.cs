namespace Tortevik.SqlBak3.App.Source.Common;

using JobRunLogger;

/// <summary>
/// Represents the context used for executing pre or post backup scripts.
/// </summary>
public sealed class ScriptExecuteContext
{
    /// <summary>
    /// The logger used for logging job run information.
    /// </summary>
    public IJobRunLogger? JobRunLogger { get; init; }
}
