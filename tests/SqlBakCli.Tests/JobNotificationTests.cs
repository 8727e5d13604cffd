using System.Text.Json.Nodes;
using static SqlBakCli.Tests.NotificationTests;

namespace SqlBakCli.Tests;

/// <summary>
/// Success and failure notifications of run-backup, by e-mail (tests/services SMTP) and Slack (the webhook stand-in).
/// </summary>
[Collection(nameof(Cli))]
public class JobNotificationTests
{
	private readonly string _id = Guid.NewGuid().ToString("N")[..8];

	private bool _hasSmtp = true;

	private (int ExitCode, string Out, string Error) RunBackup(string notifications, params string[] databases)
	{
		if (_hasSmtp)
		{
			WriteSmtpSettings(8025);
		}
		else
		{
			File.WriteAllText(Cli.SettingsFilePath, "{}");
		}
		var folder = Directory.CreateTempSubdirectory("sqlbak-backups-").FullName;
		var jobFile = folder + ".json";
		File.WriteAllText(jobFile, $$"""
			{ "type": "backup", "id": "job{{_id}}", "name": "Nightly {{_id}}", {{notifications}},
			  "sources": [ { "type": "pgsql", "host": "127.0.0.1", "port": {{File.ReadAllText("/tmp/sqlbak-cli-services/pgsql.port").Trim()}},
			    "user_name": "postgres", "user_password": "sqlbak-test", "databases": [ "{{string.Join("\", \"", databases)}}" ] } ],
			  "storages": [ { "type": "folder", "path": "{{folder}}" } ] }
			""");
		return Cli.Run("run-backup", "--job-settings", jobFile);
	}

	private static string[] Mails(string address) => Directory.GetFiles(MailFolder).Select(File.ReadAllText)
		.Where(p => p.Contains($"X-RcptTo: {address}")).Select(p => p.Replace("=\r\n", "").Replace("=\n", "")).ToArray();

	[Fact]
	public async Task SuccessIsMailedAndFailureIsMailedAndPostedToSlack()
	{
		string ok = $"ok-{_id}@example.com", failed = $"failed-{_id}@example.com";
		var notifications = $$"""
			"success_notification": { "mail_addresses": [ "{{ok}}" ] },
			"failure_notification": { "mail_addresses": [ "{{failed}}" ], "slack_webhook_url": "{{HookUrl}}" }
			""";
		var database = PgSqlSourceTests.CreateDatabase("('a1')");

		var success = RunBackup(notifications, database);

		Assert.Equal(0, success.ExitCode);
		Assert.Contains($"The success notification was sent to {ok}.", success.Out);
		var mail = Assert.Single(Mails(ok));
		Assert.Contains($"Subject: Job \"Nightly {_id}\" completed successfully", mail);
		Assert.Contains($"PostgreSQL dump of <b>{database}</b>", mail);
		Assert.Empty(Mails(failed));

		using var http = new HttpClient();
		int count = JsonNode.Parse(await http.GetStringAsync(HookUrl))!.AsArray().Count;
		var failure = RunBackup(notifications, database, "no_such_database");

		Assert.Equal(3, failure.ExitCode);
		Assert.Contains($"The failure notification was sent to {failed}.", failure.Out);
		Assert.Contains("The failure notification was sent to http://127.0.0.1:8091/services/T0000/B0000/***.", failure.Out);
		Assert.Contains($"Subject: Job \"Nightly {_id}\" failed", Assert.Single(Mails(failed)));
		Assert.Single(Mails(ok));
		var messages = JsonNode.Parse(await http.GetStringAsync(HookUrl))!.AsArray();
		Assert.Equal(count + 1, messages.Count);
		var blocks = messages[^1]!["blocks"]!.AsArray();
		Assert.Equal($"Job \"Nightly {_id}\" failed", (string?)blocks[0]!["text"]!["text"]);
		Assert.Contains("The database \"no_such_database\" is not found.", (string?)blocks[1]!["text"]!["text"]);
	}

	[Fact]
	public void FailureNoticeWaitsForThresholdFailedRunsInARow()
	{
		string failed = $"failed-{_id}@example.com";
		var notifications = $$""" "failure_notification": { "mail_addresses": [ "{{failed}}" ], "threshold": 2 } """;

		Assert.Equal(3, RunBackup(notifications, "no_such_database").ExitCode);
		Assert.Empty(Mails(failed));
		Assert.Equal(0, RunBackup(notifications, PgSqlSourceTests.CreateDatabase("('a1')")).ExitCode);
		Assert.Equal(3, RunBackup(notifications, "no_such_database").ExitCode);
		Assert.Empty(Mails(failed));
		Assert.Equal(3, RunBackup(notifications, "no_such_database").ExitCode);
		Assert.Single(Mails(failed));
	}

	[Fact]
	public void ReportWithTheLogAttachedIsMailedToEachRecipient()
	{
		WriteSmtpSettings(8025);
		string one = $"one-{_id}@example.com", two = $"two-{_id}@example.com";
		var steps = string.Join(", ", Enumerable.Repeat("""{ "type": "shell_script", "text": "true" }""", 400));
		var jobFile = Path.Combine(Directory.CreateTempSubdirectory("sqlbak-maintenance-").FullName, "job.json");
		File.WriteAllText(jobFile, $$"""
			{ "type": "maintenance", "name": "Steps {{_id}}", "success_notification": { "mail_addresses": [ "{{one}}", "{{two}}" ] },
			  "sources": [ { "type": "pgsql", "host": "127.0.0.1", "port": {{File.ReadAllText("/tmp/sqlbak-cli-services/pgsql.port").Trim()}},
			    "user_name": "postgres", "user_password": "sqlbak-test", "maintenance_handlers": [ {{steps}} ] } ] }
			""");

		var result = Cli.Run("run-maintenance", "--job-settings", jobFile);

		Assert.Equal(0, result.ExitCode);
		foreach (var address in new[] { one, two })
		{
			Assert.Contains($"The success notification was sent to {address}.", result.Out);
			Assert.Contains($"Content-Type: application/zip; name=\"Steps {_id} ", Assert.Single(Mails(address)));
		}
	}

	[Fact]
	public void WithoutAnSmtpServerEachRecipientGetsAFailedLine()
	{
		_hasSmtp = false;

		var result = RunBackup($$""" "success_notification": { "mail_addresses": [ "ok-{{_id}}@example.com" ] } """, PgSqlSourceTests.CreateDatabase("('a1')"));

		Assert.Equal(0, result.ExitCode);
		Assert.Contains($"Failed to send the success notification to ok-{_id}@example.com.", result.Out);
		Assert.Contains("No SMTP server is set in the app settings.", result.Error);
	}
}
