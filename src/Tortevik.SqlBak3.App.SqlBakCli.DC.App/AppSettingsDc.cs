/*
 * Maps the CLI's JSON app settings file to classes. The snake_case property names are held in
 * constants, so the JSON attributes and the validation paths use the same text. Every section is
 * optional and is null when absent. Validate checks only the web, FTP and SFTP proxy sections and
 * the SMTP section, each under its own path, and gives no results for a section that is missing.
 */
using System.Text.Json.Serialization;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.App;

/// <summary>
/// The app settings file (<c>~/.sqlbak-cli/sqlbak-cli.json</c>).
/// </summary>
internal class AppSettingsDc : IValidatableJson
{
	public const string AgentName_JsonProperty = "agent_name";
	public const string TempFolder_JsonProperty = "temp_folder";
	public const string Logging_JsonProperty = "logging";
	public const string WebProxy_JsonProperty = "web_proxy";
	public const string FtpProxy_JsonProperty = "ftp_proxy";
	public const string SftpProxy_JsonProperty = "sftp_proxy";
	public const string Smtp_JsonProperty = "smtp";
	public const string Sources_JsonProperty = "sources";

	[JsonPropertyName(AgentName_JsonProperty)]
	public string? AgentName { get; init; }

	[JsonPropertyName(TempFolder_JsonProperty)]
	public string? TempFolder { get; init; }

	[JsonPropertyName(Logging_JsonProperty)]
	public LoggingSettingsDc? Logging { get; init; }

	[JsonPropertyName(WebProxy_JsonProperty)]
	public WebProxySettingsDc? WebProxy { get; init; }

	[JsonPropertyName(FtpProxy_JsonProperty)]
	public FtpProxySettingsDc? FtpProxy { get; init; }

	[JsonPropertyName(SftpProxy_JsonProperty)]
	public SftpProxySettingsDc? SftpProxy { get; init; }

	[JsonPropertyName(Smtp_JsonProperty)]
	public SmtpSettingsDc? Smtp { get; init; }

	[JsonPropertyName(Sources_JsonProperty)]
	public AppSourcesSettingsDc? Sources { get; init; }

	/// <summary>
	/// A missing section gives an empty array, so Concat joins only the results of sections that
	/// are present. Agent name, temp folder, logging and sources are not checked.
	/// </summary>
	public IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(
		WebProxy?.Validate(JsonValidationHelper.CombineJsonPath(path, WebProxy_JsonProperty)) ?? [],
		FtpProxy?.Validate(JsonValidationHelper.CombineJsonPath(path, FtpProxy_JsonProperty)) ?? [],
		SftpProxy?.Validate(JsonValidationHelper.CombineJsonPath(path, SftpProxy_JsonProperty)) ?? [],
		Smtp?.Validate(JsonValidationHelper.CombineJsonPath(path, Smtp_JsonProperty)) ?? []);
}

/// <summary>
/// Holds settings for each database engine; each key may be absent and is then null.
/// </summary>
internal class AppSourcesSettingsDc
{
	[JsonPropertyName("mssql")]
	public MsSqlAppSettingsDc? MsSql { get; init; }

	[JsonPropertyName("mysql")]
	public MySqlAppSettingsDc? MySql { get; init; }

	[JsonPropertyName("pgsql")]
	public PgSqlAppSettingsDc? PgSql { get; init; }
}

/// <summary>
/// Only a backup folder is shared by the three engines. The subclasses add nothing beyond telling
/// the engines apart by type.
/// </summary>
internal abstract class AbstractSourceAppSettingsDc
{
	[JsonPropertyName("backup_folder")]
	public string? BackupFolder { get; init; }
}

internal class MsSqlAppSettingsDc : AbstractSourceAppSettingsDc
{
}

internal class MySqlAppSettingsDc : AbstractSourceAppSettingsDc
{
}

internal class PgSqlAppSettingsDc : AbstractSourceAppSettingsDc
{
}
