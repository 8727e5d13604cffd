/*
 * Holds the driveType string from the Graph drive reply, null when absent.
 */
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetOneDriveTypeResponseData
{
	[JsonPropertyName("driveType")]
	public string? DriveType { get; init; }
}
