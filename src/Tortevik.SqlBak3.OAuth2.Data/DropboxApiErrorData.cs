/*
 * Reads a Dropbox API error body, where the code sits in a nested object's ".tag" field, and
 * builds a text with a fixed heading plus one line each for code, summary and user message when
 * they are not blank.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.OAuth2.Data;

internal class DropboxApiErrorData : IErrorData
{
	[JsonPropertyName("error")]
	public InternalErrorData? Error { get; init; }

	[JsonPropertyName("error_summary")]
	public string? ErrorSummary { get; init; }

	[JsonPropertyName("user_message")]
	public string? UserMessage { get; init; }

	public string GetErrorMessage()
	{
		var errorMessage = new StringBuilder("Dropbox API error");

		// A missing error object gives a null code, which the blank check skips.
		if(!string.IsNullOrWhiteSpace(Error?.ErrorCode))
		{
			errorMessage.AppendLine().AppendFormat("Error code {0}", Error?.ErrorCode);
		}

		if(!string.IsNullOrWhiteSpace(ErrorSummary))
		{
			errorMessage.AppendLine().AppendFormat("Error summary: {0}", ErrorSummary);
		}

		if(!string.IsNullOrWhiteSpace(UserMessage))
		{
			errorMessage.AppendLine().AppendFormat("Message: {0}", UserMessage);
		}

		return errorMessage.ToString();
	}

	internal class InternalErrorData
	{
		[JsonPropertyName(".tag")]
		public string ErrorCode { get; init; }
	}
}
