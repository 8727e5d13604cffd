/*
 * Base for OAuth2 error bodies with "error" and "error_description" fields; each storage subclass
 * only picks the storage name the message carries.
 */
using System;
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.Common.Storage;
using static Tortevik.Utils.EnumExtension;

namespace Tortevik.SqlBak3.OAuth2.Data;

internal abstract class ErrorData : IErrorData
{
	public abstract string GetErrorMessage();

	[JsonPropertyName("error")]
	public string? ErrorCode { get; init; }

	[JsonPropertyName("error_description")]
	public string? ErrorDescription { get; init; }
	
	protected string GetErrorMessage(StorageTypeEnum storageType)
	{
		// The description wins over the code: with both set only the description shows, and with
		// neither the generic unknown-error text is returned.
		if(!string.IsNullOrWhiteSpace(ErrorDescription))
			return $"{storageType.GetDisplayName()} error: {Environment.NewLine}{ErrorDescription}";

		if(!string.IsNullOrWhiteSpace(ErrorCode))
			return $"{storageType.GetDisplayName()} error: \"{ErrorCode}\".";

		return $"Unknown {storageType.GetDisplayName()} error.";
	}
}
