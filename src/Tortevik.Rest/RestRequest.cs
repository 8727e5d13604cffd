using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace Tortevik.Rest;

/// <summary>
/// A REST request: its method, URI, headers (the properties marked <see cref="RestRequestDataAttribute"/>) and body.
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
	/// Builds the message: a GET gets no body unless one is given.
	/// </summary>
	public virtual HttpRequestMessage CreateRequestMessage(HttpContent? content = null)
	{
		var requestMessage = new HttpRequestMessage(GetHttpMethod(), GetRequestUri())
		{
			Content = content ?? (GetHttpMethod() == HttpMethod.Get ? null : CreateContent()),
		};

		foreach (var property in GetType().GetProperties())
		{
			var name = property.GetCustomAttribute<RestRequestDataAttribute>()?.Name;
			var value = name == null ? null : property.GetValue(this);

			if (value != null)
			{
				requestMessage.Headers.TryAddWithoutValidation(name!, Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}

		return requestMessage;
	}
}
