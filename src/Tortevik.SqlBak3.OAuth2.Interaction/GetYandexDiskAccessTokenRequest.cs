/*
 * Code-exchange request to the Yandex OAuth token endpoint that can also send device_id and
 * device_name body fields taken from the settings parameters.
 */
using System.Text.Json.Serialization;
using Tortevik.Rest;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetYandexDiskAccessTokenRequest : GetAccessTokenRequestBase
{
	public GetYandexDiskAccessTokenRequest(string authorizationCode, OAuth2Settings settings) : base(authorizationCode, settings)
	{
		// Each device field is set only when its parameter exists and is not null; a non-string
		// value throws from TryGetParamAsString.
		if (settings.TryGetParamAsString(OAuth2Settings.YandexDiskParams.DeviceId, out var deviceId))
		{
			DeviceId = deviceId;
		}

		if (settings.TryGetParamAsString(OAuth2Settings.YandexDiskParams.DeviceName, out var deviceName))
		{
			DeviceName = deviceName;
		}
	}

	[RestRequestData("device_id", RestRequestDataAttribute.PlacementEnum.Body)]
	public string? DeviceId { get; init; }

	[RestRequestData("device_name", RestRequestDataAttribute.PlacementEnum.Body)]
	public string? DeviceName { get; init; }

	public override string GetRequestBaseUri() => "https://oauth.yandex.ru/token";
}
