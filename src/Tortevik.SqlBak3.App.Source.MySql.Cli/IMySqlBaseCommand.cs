namespace Tortevik.SqlBak3.App.Source.MySql.Cli;

internal interface IMySqlBaseCommand
{
    /// <summary>
    /// An attached command passes its owner's connection to its base and so shares it.
    /// </summary>
    MySqlConnection Connection { get; }

    /// <summary>
    /// An optional output delegate that are invoked asynchronously whenever a message is arrived from the standard stdout.
    /// </summary>
    Func<string, CancellationToken, Task>? OutputStringReceivedAsync { get; }

    /// <summary>
    /// An optional output delegate that are invoked whenever a message is arrived from the standard stderr.
    /// </summary>
    Func<string, CancellationToken, Task>? ErrorStringReceivedAsync { get; }
}
