/*
 * Parses the --email argument into a MailAddress with MailAddress.TryCreate. A missing value
 * returns null, and a malformed address throws SqlBakAppException naming the argument and the raw
 * text.
 */
using System.Net.Mail;
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.Common.Exceptions;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Parsers;

// --email <mail-address>
internal class MailAddressValueParser : ArgumentValueParser
{
    /// <inheritdoc />
    public override object? Parse(Type type, string? str)
    {
        if (str is null)
            return null;

        if (!MailAddress.TryCreate(str, out MailAddress? mailAddress))
        {
            throw new SqlBakAppException(
                string.Format(CliStrings.Common_ArgumentInvalidValue_Err2, "email", str));
        }

        return mailAddress;
    }
}
