/*
 * Encrypts a secret with StringProtector and prints the result to standard output. The plain text
 * comes from a file when --file is non-blank, otherwise from --text. When both are blank it is
 * typed at the console with each character masked. Escape during typing ends the command with exit
 * code 2; otherwise the exit code is 0.
 */
using System.ComponentModel.DataAnnotations;
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.Common.Exceptions;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli;

/// <summary>
/// Encrypts text given as argument, read from file or typed in console. 
/// </summary>
[CliCommand("encrypt", Converter = typeof(EncryptCommandConverter), HelpIndex = 4,
    ResourceType = typeof(CliStrings),
    DisplayName = nameof(CliStrings.Encrypt_Cmd_DisplayName),
    Description = nameof(CliStrings.Encrypt_Cmd_Description2))]
internal class EncryptCommand : AbstractCliCommand
{
    /// <summary>
    /// text
    /// </summary>
    [CliArgument(new[] { "text", "t" }, IsRequired = false,
        ResourceType = typeof(CliStrings),
        DisplayName = nameof(CliStrings.Encypt_Arg_Text_DisplayName))]
    public string? Text { get; set; }

    /// <summary>
    /// file
    /// </summary>
    [CliArgument(new[] { "file", "f" }, IsRequired = false,
        ResourceType = typeof(CliStrings),
        DisplayName = nameof(CliStrings.Encypt_Arg_File_DisplayName))]
    public string? File { get; set; }

    /// <inheritdoc />
    protected override async Task<int> DoRunAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        string? text = this.Text;
        string? file = this.File;

        // A non-blank file path takes precedence over --text, and the whole file content,
        // including any trailing newline, is encrypted.
        if (!string.IsNullOrWhiteSpace(file))
        {
            text = await System.IO.File.ReadAllTextAsync(file, cancellationToken)
                .ConfigureAwait(false);
        }
        else if (string.IsNullOrWhiteSpace(text))
        {
            await Console.Out.WriteAsync(CliStrings.Encrypt_EnterStringForEncryption_Msg + " ", cancellationToken)
                .ConfigureAwait(false);

            text = string.Empty;
            ConsoleKey key;
            
            do
            {
                // ReadKey(true) suppresses the echo so the typed characters never appear; only
                // asterisks are written.
                ConsoleKeyInfo keyInfo = Console.ReadKey(true);
                key = keyInfo.Key;
                // Backspace erases the last asterisk with "\b \b" and drops the last character, so
                // typing a, b, Backspace, c leaves text "ac" and shows "**". On empty text,
                // Backspace is ignored as a control character.
                if (key == ConsoleKey.Backspace && text.Length > 0)
                {
                    await Console.Out.WriteAsync("\b" + " " + "\b", cancellationToken).ConfigureAwait(false);
                    text = text[..^1];
                }
                else if (!char.IsControl(keyInfo.KeyChar))
                {
                    await Console.Out.WriteAsync("*", cancellationToken).ConfigureAwait(false);
                    text += keyInfo.KeyChar;
                }
            } while (key is not (ConsoleKey.Enter or ConsoleKey.Escape) && !cancellationToken.IsCancellationRequested);

            // Escape exits with 2 before anything is encrypted or printed.
            if (key == ConsoleKey.Escape)
                return 2;

            await Console.Out.WriteLineAsync(cancellationToken).ConfigureAwait(false);
        }

        string? encryptedText = StringProtector.Encrypt(text);
        // Nothing is printed when Encrypt returns null, yet the exit code stays 0.
        if (encryptedText is not null)
            await Console.Out.WriteLineAsync(encryptedText, cancellationToken).ConfigureAwait(false);
            
        return 0;
    }
}
