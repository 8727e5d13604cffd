using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.PgSql.Data;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;

/// <summary>
/// Finds psql and pg_dump: in the user's folder, else (on Windows) in the bundled folder that fits the server version, else on the PATH.
/// </summary>
internal sealed class PgSqlBinarySelector(PgSqlConnection connection, ILogger? logger) : SourceBinarySelector<PgSqlProgramEnum>(logger)
{
    /// <summary>
    /// Saves the caller's flag while the version query runs, so it can be put back afterwards.
    /// </summary>
    private bool _useDefaultSourceBinaryFolderOnly;

    protected override Version DefaultBinaryVersion { get; } = new(15, 0);

    protected override string SourceBinaryFolder => "PostgreSQL";

    protected override string? GetSpecifiedBinaryFolder() => connection.Settings.PgSqlBinFolder;

    protected override string GetProgramName(PgSqlProgramEnum program) => program.GetProgramName();

    protected override string GetProgramDirectoryNotFoundMessage(string binFolder) => string.Format(PgSqlStrings.ERROR_PgSQLDirectoryNotFound1, binFolder);

    protected override string GetProgramNotFoundMessage(string programFilePath)
        => string.Format(PgSqlStrings.ERROR_PgSQLProgramNotFound1, Path.GetDirectoryName(programFilePath), Path.GetFileName(programFilePath));

    // The version query runs psql itself: it must take the default folder, not ask for the version again.
    protected override void BeforeGetSourceVersion()
    {
        _useDefaultSourceBinaryFolderOnly = connection.UseDefaultSourceBinaryFolderOnly;
        // The version query needs a psql, and the flag keeps it from going through version-based
        // selection again.
        connection.UseDefaultSourceBinaryFolderOnly = true;
    }

    /// <summary>
    /// Puts back the saved flag whatever the outcome; success is not looked at.
    /// </summary>
    protected override void AfterGetSourceVersion(bool success) => connection.UseDefaultSourceBinaryFolderOnly = _useDefaultSourceBinaryFolderOnly;

    protected override async Task<Version?> DoGetSourceVersionAsync(string sourceBinaryFolder, CancellationToken cancellationToken = default)
    {
        // The connection caches the record, so psql runs for this only the first time.
        var record = await connection.GetPgSqlVersionRecordAsync(cancellationToken).ConfigureAwait(false);
        // Parse may leave the version null, and that null is returned as is.
        record.Parse(out var version);
        return version;
    }
}
