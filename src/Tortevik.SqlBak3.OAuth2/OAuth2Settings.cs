/*
 * Client configuration for the OAuth2 flows: the client id, optional secret, scope and redirect
 * URI, plus a free-form parameter bag keyed by the constants in the nested classes. Request
 * classes copy the fixed fields and read parameters through the typed Try methods.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Tortevik.Common;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.OAuth2;

public sealed class OAuth2Settings(IDictionary<string, object?>? oauth2Params = null)
{
	public required string         ClientId     { get; set; }
	public           string?       ClientSecret { get; set; }
	public           string?       Scope        { get; set; }
	public           string?       RedirectUri  { get; set; }
	/// <summary>
	/// The constructor's dictionary is copied into a new one, so later changes to the caller's
	/// dictionary do not reach Params; null or empty input gives an empty bag.
	/// </summary>
	public           Dictionary<string, object?> Params { get; } = oauth2Params.IsNullOrEmpty() ? new Dictionary<string, object?>() : new Dictionary<string, object?>(oauth2Params);

	internal bool TryGetParamAsString(string parameterKey, [NotNullWhen(true)] out string? value)
	{
		// A key holding null counts as absent and returns false; a value of another type throws
		// DevException instead of returning false.
		if (Params.TryGetValue(parameterKey, out var paramValue) && paramValue != null)
		{
			value = paramValue as string ?? throw new DevException($"The \"{parameterKey}\" parameter must be a string.");

			return true;
		}

		value = null;
		return false;
	}

	internal bool TryGetParamAsBool(string parameterKey, [NotNullWhen(true)] out bool? value)
	{
		if (Params.TryGetValue(parameterKey, out var paramValue) && paramValue != null)
		{
			// Same rules as TryGetParamAsString, for booleans: a string "true" is not converted
			// and throws.
			value = paramValue as bool? ?? throw new DevException($"The \"{parameterKey}\" parameter must be a boolean.");

			return true;
		}

		value = null;
		return false;
	}

	/// <summary>
	/// Params is copied again through the constructor, so the clone's bag is independent, though
	/// the values themselves are shared references.
	/// </summary>
	public OAuth2Settings Clone() => new(Params) {ClientId = ClientId, ClientSecret = ClientSecret, Scope = Scope, RedirectUri = RedirectUri};

	public static class GeneralParams
	{
		public const string State = "state";
	}

	public static class GoogleDriveParams
	{
		public const string AccessType           = "access_type";
		public const string LoginHint            = "login_hint";
		public const string Prompt               = "prompt";
		public const string IncludeGrantedScopes = "include_granted_scopes";
	}

	public static class DropboxParams
	{
		public const string TokenAccessType       = "token_access_type";
		public const string ForceReapprove        = "force_reapprove";
		public const string ForceReauthentication = "force_reauthentication";
		public const string Locale                = "locale";
	}

	public static class OneDriveParams
	{
		public const string ResponseMode = "response_mode";

		public const string LoginHint = "login_hint";
		public const string Prompt    = "prompt";
		public const string Tenant    = "tenant";
	}

	public static class YandexDiskParams
	{
		public const string DeviceId      = "device_id";
		public const string DeviceName    = "device_name";
		public const string OptionalScope = "optional_scope";
		public const string LoginHint     = "login_hint";
		public const string ForceConfirm  = "force_confirm";
	}
}
