/*
 * Reads a Yandex.Disk API error body and builds a text with a fixed heading followed by the code,
 * message and description, each on its own line and only when not blank.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.OAuth2.Data;

internal class YandexDiskApiErrorData : IErrorData
{
	/// <summary>
	/// The JSON "error" field carries the code here.
	/// </summary>
	[JsonPropertyName("error")]
	public string? Code { get; init; }
	
	[JsonPropertyName("message")]
	public string? Message { get; init; }

	[JsonPropertyName("description")]
	public string? Description { get; init; }

	public string GetErrorMessage()
	{
		var errorMessage = new StringBuilder("Yandex.Disk API error");

		if(!string.IsNullOrWhiteSpace(Code))
		{
			errorMessage.AppendLine().AppendFormat("Error code {0}", Code);
		}

		if(!string.IsNullOrWhiteSpace(Message))
		{
			errorMessage.AppendLine().AppendFormat("Message: {0}", Message);
		}

		if(!string.IsNullOrWhiteSpace(Description))
		{
			errorMessage.AppendLine().AppendFormat("Description: {0}", Description);
		}
		
		return errorMessage.ToString();
	}
}
