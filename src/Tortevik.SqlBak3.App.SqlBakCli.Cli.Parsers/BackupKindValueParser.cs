/*
 * Converts the --backup-type argument text into a nullable BackupKindEnum. It first matches the
 * aliases in CliDefs.BackupKindDefs.Map, ignoring case, and then tries the string's TryGetValue
 * extension. Null passes through as null, and any other unmatched text throws SqlBakAppException.
 */
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.Common.Exceptions;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Parsers;

// --backup-type <split-diff_with_full|split-full|copy-full|split-diff|split-tran|split-diff-tran>
internal sealed class BackupKindValueParser : ArgumentValueParser
{
    /// <inheritdoc />
    public override object? Parse(Type type, string? str)
    {
        if (str is null)
            return null;

        // The cast to BackupKindEnum? makes FirstOrDefault return null, not the enum's first
        // member, when no alias matches.
        BackupKindEnum? value = CliDefs.BackupKindDefs.Map
            .Where(p => p.Value.Any(v => string.Equals(v, str, StringComparison.InvariantCultureIgnoreCase)))
            .Select(p => (BackupKindEnum?)p.Key)
            .FirstOrDefault();

        if (value == null && !str.TryGetValue(out value))
        {
            throw new SqlBakAppException(
                string.Format(CliStrings.Common_ArgumentInvalidValue_Err2, "backup-type", str));
        }

        return value;
    }
}
