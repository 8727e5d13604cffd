/*
 * Maps the --log-level text to JobRunLogLevelEnum. Short aliases are checked after lower-casing,
 * other text goes to the TryGetValue extension, and an unmatched value throws SqlBakAppException.
 */
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.Common.Exceptions;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Parsers;

// --log-level <d|i|info|w|warn|e>
internal sealed class JobLogLevelValueParser : ArgumentValueParser
{
    /// <inheritdoc />
    public override object? Parse(Type type, string? str)
    {
        if (str is null)
            return null;

        // Lower-casing makes the aliases case-insensitive: "WARN" becomes "warn" and yields
        // Warning, while input like "x" reaches the fallback.
        JobRunLogLevelEnum value = str.ToLower() switch
        {
            "d" => JobRunLogLevelEnum.Debug,
            "i" or "info" => JobRunLogLevelEnum.Info,
            "w" or "warn" => JobRunLogLevelEnum.Warning,
            "e" => JobRunLogLevelEnum.Error,
            _ => str.TryGetValue(out JobRunLogLevelEnum? v)
                ? v.Value
                : throw new SqlBakAppException(
                    string.Format(CliStrings.Common_ArgumentInvalidValue_Err2, "log-level", str)),
        };

        return value;
    }
}
