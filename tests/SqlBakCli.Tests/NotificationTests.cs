using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SqlBakCli.Tests;

/// <summary>
/// test-email against the SMTP server and test-slack against the Slack webhook stand-in that tests/services starts.
/// </summary>
[Collection(nameof(Cli))]
public class NotificationTests
{
	internal const string MailFolder = "/tmp/sqlbak-cli-services/mail/new";
	internal const string HookUrl = "http://127.0.0.1:8091/services/T0000/B0000/test-hook-secret";

	/// <summary>
	/// Binds port 0 so the system picks a free port, then releases it, so nothing is listening on
	/// the returned port.
	/// </summary>
	private static int ClosedPort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>
	/// Overwrites the settings with only an smtp section. With three dollar signs, only triple
	/// braces interpolate, so the JSON braces stay literal.
	/// </summary>
	internal static void WriteSmtpSettings(int port)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(Cli.SettingsFilePath)!);
		File.WriteAllText(Cli.SettingsFilePath,
			$$$"""{"smtp": {"host": "127.0.0.1", "port": {{{port}}}, "from_email_address": "backup@example.com", "is_ssl_enabled": false}}""");
	}

	[Fact]
	public void TestEmailSendsTheTestMessage()
	{
		WriteSmtpSettings(8025);
		// A unique recipient finds this test's message among all files in the mail folder.
		string address = $"test-{Guid.NewGuid():N}@example.com";

		var (exitCode, output, _) = Cli.Run("test-email", "--email", address);

		Assert.Equal(0, exitCode);
		Assert.Contains($"Test email sent to {address}.", output);
		// The X-RcptTo header identifies the file written for this recipient.
		string message = Directory.GetFiles(MailFolder).Select(File.ReadAllText).Single(p => p.Contains($"X-RcptTo: {address}"));
		Assert.Contains("Subject: [SqlBak CLI] Testing email", message);
		// Decodes quoted-printable: drops soft line breaks ("=" at the end of a line) and turns
		// each =XX into the character with that hex code, so =3D becomes "=".
		string body = Regex.Replace(message.Replace("=\r\n", "").Replace("=\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
		Assert.Contains("Content-Type: text/html", message);
		Assert.Contains("<h2 style=\"font-size:17px\">[SqlBak CLI] Testing email</h2>", body);
		Assert.Contains($"This is a test email from SqlBak CLI on agent {Environment.MachineName}.", body);
	}

	[Fact]
	public void TestEmailToUnreachableServerFails()
	{
		WriteSmtpSettings(ClosedPort());

		var (exitCode, output, error) = Cli.Run("test-email", "--email", "someone@example.com");

		Assert.Equal(1, exitCode);
		// The short message goes to stdout and the mail client's exception text goes to stderr.
		Assert.Contains("Failed to send the test email to someone@example.com.", output);
		Assert.Contains("Failure sending mail.", error);
	}

	[Fact]
	public void TestEmailRefusesMalformedAddress()
	{
		// The address is rejected before any mail is sent, and the error quotes it.
		var (exitCode, _, error) = Cli.Run("test-email", "--email", "not-an-address");

		Assert.Equal(1, exitCode);
		Assert.Contains("\"not-an-address\"", error);
	}

	[Fact]
	public async Task TestSlackPostsTheTestMessageToPlainAndEncryptedUrl()
	{
		using var http = new HttpClient();
		int count = JsonNode.Parse(await http.GetStringAsync(HookUrl))!.AsArray().Count;
		// The encrypted form of the same URL must also be accepted by test-slack.
		string encryptedUrl = Cli.Run("encrypt", "--text", HookUrl).Out.Trim();

		foreach (string url in new[] { HookUrl, encryptedUrl })
		{
			var (exitCode, output, _) = Cli.Run("test-slack", "--url", url);
			Assert.Equal(0, exitCode);
			// The last path segment of the hook URL is printed as ***.
			Assert.Contains("Test message sent to Slack: http://127.0.0.1:8091/services/T0000/B0000/***.", output);
		}

		var messages = JsonNode.Parse(await http.GetStringAsync(HookUrl))!.AsArray();
		// One new message per URL.
		Assert.Equal(count + 2, messages.Count);
		// The newest message: a header text, then a mrkdwn section, then an elements list whose
		// first item is plain_text.
		var blocks = messages[^1]!["blocks"]!.AsArray();
		Assert.Equal("[SqlBak CLI] Testing Slack", (string?)blocks[0]!["text"]!["text"]);
		Assert.Equal("mrkdwn", (string?)blocks[1]!["text"]!["type"]);
		Assert.Equal("plain_text", (string?)blocks[2]!["elements"]![0]!["type"]);
	}

	[Fact]
	public void TestSlackToUnknownHookFails()
	{
		var (exitCode, output, error) = Cli.Run("test-slack", "--url", "http://127.0.0.1:8091/services/T0000/B0000/unknown");

		Assert.Equal(1, exitCode);
		Assert.Contains("Failed to send the test message to Slack: http://127.0.0.1:8091/services/T0000/B0000/***.", output);
		Assert.Contains("no_service", error);
	}

	[Fact]
	public void TestSlackToUnreachableServerFails()
	{
		var (exitCode, output, _) = Cli.Run("test-slack", "--url", $"http://127.0.0.1:{ClosedPort()}/services/T0000/B0000/test");

		Assert.Equal(1, exitCode);
		Assert.Contains("Failed to send the test message to Slack:", output);
	}
}
