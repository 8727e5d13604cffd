/*
 * Turns a Box API error body with code and message fields into a multi-line text: a fixed heading,
 * then each non-blank field on its own line.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.OAuth2.Data;

internal class BoxApiErrorData : IErrorData
{
	[JsonPropertyName("code")]
	public string Code { get; init; }

	[JsonPropertyName("message")]
	public string Message { get; init; }
	
	public string GetErrorMessage()
	{
		var errorMessage = new StringBuilder("Box API error");
		
		if(!string.IsNullOrWhiteSpace(Code))
		{
			errorMessage.AppendLine().AppendFormat("Error code {0}", Code);
		}

		if(!string.IsNullOrWhiteSpace(Message))
		{
			errorMessage.AppendLine().AppendFormat("Message: {0}", Message);
		}

		return errorMessage.ToString();
	}
}
