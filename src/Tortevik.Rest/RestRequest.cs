using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace Tortevik.Rest;

/// <summary>
/// A REST request: its method, URI, headers, query parameters and form fields (the properties marked <see cref="RestRequestDataAttribute"/>) and body.
/// </summary>
public abstract class RestRequest
{
	public abstract string? GetRequestUri();

	public abstract HttpMethod GetHttpMethod();

	protected virtual HttpContent? CreateContent() => null;

	/// <summary>
	/// The request itself, serialized as JSON by its runtime type.
	/// </summary>
	protected HttpContent CreateJsonContent(JsonSerializerOptions? options) =>
		new StringContent(JsonSerializer.Serialize(this, GetType(), options), Encoding.UTF8, "application/json");

	/// <summary>
	/// The non-null properties placed in the body, as a form-url-encoded body.
	/// </summary>
	protected HttpContent CreateFormUrlEncodedContent() =>
		new FormUrlEncodedContent(EnumerateData(RestRequestDataAttribute.PlacementEnum.Body).Where(p => p.Value != null));

	/// <summary>
	/// The properties placed in the query string, null values included.
	/// </summary>
	protected IEnumerable<KeyValuePair<string, string?>> EnumerateQueryParams() => EnumerateData(RestRequestDataAttribute.PlacementEnum.QueryParam);

	private IEnumerable<KeyValuePair<string, string?>> EnumerateData(RestRequestDataAttribute.PlacementEnum placement) =>
		from property in GetType().GetProperties()
		let attribute = property.GetCustomAttribute<RestRequestDataAttribute>()
		where attribute?.Placement == placement
		let value = property.GetValue(this)
		select new KeyValuePair<string, string?>(attribute.Name, value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));

	/// <summary>
	/// Builds the message: a GET gets no body unless one is given.
	/// </summary>
	public virtual HttpRequestMessage CreateRequestMessage(HttpContent? content = null)
	{
		var requestMessage = new HttpRequestMessage(GetHttpMethod(), GetRequestUri())
		{
			Content = content ?? (GetHttpMethod() == HttpMethod.Get ? null : CreateContent()),
		};

		foreach (var (name, value) in EnumerateData(RestRequestDataAttribute.PlacementEnum.Header))
		{
			if (value != null)
			{
				requestMessage.Headers.TryAddWithoutValidation(name, value);
			}
		}

		return requestMessage;
	}
}
