/*
 * Maps the JSON logging section. The level is read through the enum converter and stays at
 * LoggingDefaults.Level when the key is absent; the folder is optional.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.Common.Settings;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.App;

internal class LoggingSettingsDc
{
	[JsonPropertyName("level")]
	[JsonConverter(typeof(JsonEnumConverter))]
	public LogLevel Level { get; init; } = LoggingDefaults.Level;

	[JsonPropertyName("folder")]
	public string? Folder { get; init; }
}
