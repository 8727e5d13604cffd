namespace Tortevik.SqlBak3.App.Source.Common;

/// <summary>
/// A script to run on a source.
/// </summary>
/// <param name="commandTimeout">Seconds; 0 means no limit.</param>
public class SourceScript(string text, int commandTimeout, params SourceScriptParameter[] parameters)
{
    public string Text { get; } = text;

    /// <summary>
    /// Has no effect when the script is sent with its own timeout, as BACKUP and RESTORE are.
    /// </summary>
    public int CommandTimeout { get; } = commandTimeout;

    /// <summary>
    /// Called without parameters, this is an empty array.
    /// </summary>
    public IEnumerable<SourceScriptParameter> Parameters { get; } = parameters;
}

public class SourceScriptParameter(string name, object? value)
{
    public string Name { get; } = name;

    public object? Value { get; } = value;
}
