using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.Common;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.Connection;

/// <summary>
/// Finds the MySQL programs: in the user's folder, else (on Windows) in the bundled folder that fits the server version, else on the PATH.
/// </summary>
internal sealed class MySqlBinarySelector(MySqlConnection connection, ILogger? logger) : SourceBinarySelector<MySqlProgramEnum>(logger)
{
    private bool _useDefaultSourceBinaryFolderOnly;

    protected override Version DefaultBinaryVersion { get; } = new(8, 0);

    protected override string SourceBinaryFolder => "MySQL";

    protected override string? GetSpecifiedBinaryFolder() => connection.Settings.MySqlBinFolder;

    protected override string GetProgramName(MySqlProgramEnum program) => program.GetProgramName();

    protected override string GetProgramDirectoryNotFoundMessage(string binFolder) => $"The MySQL programs folder \"{binFolder}\" is not found.";

    protected override string GetProgramNotFoundMessage(string programFilePath) => $"The MySQL program \"{programFilePath}\" is not found.";

    // The version query runs mysql itself: it must take the default folder, not ask for the version again.
    protected override void BeforeGetSourceVersion()
    {
        // The caller's value is kept here. AfterGetSourceVersion puts it back whatever its success
        // flag says.
        _useDefaultSourceBinaryFolderOnly = connection.UseDefaultSourceBinaryFolderOnly;
        connection.UseDefaultSourceBinaryFolderOnly = true;
    }

    protected override void AfterGetSourceVersion(bool success) => connection.UseDefaultSourceBinaryFolderOnly = _useDefaultSourceBinaryFolderOnly;

    protected override async Task<Version?> DoGetSourceVersionAsync(string sourceBinaryFolder, CancellationToken cancellationToken = default)
    {
        var record = await connection.GetMySqlVersionAsync(cancellationToken).ConfigureAwait(false);
        // Only the leading digits and dots are kept, so "8.0.36-log" parses as 8.0.36. A missing
        // version, or one that does not start with a number, gives null.
        return Version.TryParse(new string(record.Version?.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()), out var version) ? version : null;
    }
}
