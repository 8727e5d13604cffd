/*
 * Reads a OneDrive API error body whose nested error object holds a string code and message, and
 * lists each non-blank one under a fixed heading.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.OAuth2.Data;

internal class OneDriveApiErrorData : IErrorData
{
	[JsonPropertyName("error")]
	public ErrorData? Error { get; init; }

	public string GetErrorMessage()
	{
		var errorMessage = new StringBuilder("OneDrive API error");

		// With no error object both checks see null and only the heading is returned.
		if(!string.IsNullOrWhiteSpace(Error?.Code))
		{
			errorMessage.AppendLine().AppendFormat("Error code {0}", Error?.Code);
		}

		if(!string.IsNullOrWhiteSpace(Error?.Message))
		{
			errorMessage.AppendLine().AppendFormat("Message: {0}", Error?.Message);
		}

		return errorMessage.ToString();
	}
	
	internal class ErrorData
	{
		[JsonPropertyName("code")]
		public string Code { get; init; }

		[JsonPropertyName("message")]
		public string Message { get; init; }
	}
}
