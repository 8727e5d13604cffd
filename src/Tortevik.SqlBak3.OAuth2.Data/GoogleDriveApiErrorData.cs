/*
 * Reads a Google Drive API error body whose nested error object holds a numeric code and a
 * message, and lists each one present under a fixed heading.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.OAuth2.Data;

internal class GoogleDriveApiErrorData : IErrorData
{
	[JsonPropertyName("error")]
	public ErrorData? Error { get; init; }

	public string GetErrorMessage()
	{
		var errorMessage = new StringBuilder("GoogleDrive API error");

		// The code is checked for null only, so a code of 0 is still printed.
		if(Error?.Code != null)
		{
			errorMessage.AppendLine().AppendFormat("Error code {0:d}", Error?.Code);
		}

		if(!string.IsNullOrWhiteSpace(Error?.Message))
		{
			errorMessage.AppendLine().AppendFormat("Message: {0}", Error?.Message);
		}

		return errorMessage.ToString();
	}
	
	public class ErrorData
	{
		[JsonPropertyName("code")]
		public int? Code { get; init; }

		[JsonPropertyName("message")]
		public string Message { get; init; }
	}
}
