/*
 * Checks that the encrypt command's output decrypts back with StringProtector, whether the secret
 * came from --text or --file. It also checks that SMTP settings read through JsonHelper accept a
 * password either as StringProtector output or as plain text.
 */
using System.Text.Json;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC;
using Tortevik.SqlBak3.App.SqlBakCli.DC.App;

namespace SqlBakCli.Tests;

[Collection(nameof(Cli))]
public class EncryptTests
{
	[Fact]
	public void EncryptedTextAndFileDecryptToTheSecret()
	{
		// The text contains a space and dollar signs, so it must reach the command unchanged as
		// one argument. The output is trimmed before decrypting.
		var (exitCode, output, _) = Cli.Run("encrypt", "--text", "pa$$ word");
		Assert.Equal(0, exitCode);
		Assert.True(StringProtector.TryDecryptAsString(output.Trim(), out var text));
		Assert.Equal("pa$$ word", text);

		var file = Path.Combine(Cli.Home, "secret.txt");
		File.WriteAllText(file, "from a file");
		(exitCode, output, _) = Cli.Run("encrypt", "--file", file);
		Assert.Equal(0, exitCode);
		Assert.True(StringProtector.TryDecryptAsString(output.Trim(), out text));
		Assert.Equal("from a file", text);
	}

	[Fact]
	public void SettingsReadEncryptedAndPlainPasswords()
	{
		var encrypted = StringProtector.Encrypt("secret");
		var json = $$"""{"host": "h", "from_email_address": "a@b.c", "password": "{{encrypted}}"}""";

		Assert.Equal("secret", JsonSerializer.Deserialize<SmtpSettingsDc>(json, JsonHelper.JsonSerializerOptions)!.Password);
		Assert.Equal("plain", JsonSerializer.Deserialize<SmtpSettingsDc>("""{"password": "plain"}""", JsonHelper.JsonSerializerOptions)!.Password);
		// A malformed value makes TryDecryptAsString return false instead of throwing.
		Assert.False(StringProtector.TryDecryptAsString("enc:not-base64", out _));
	}
}
