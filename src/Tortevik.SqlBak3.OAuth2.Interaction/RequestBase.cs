/*
 * Base for every request here: holds the HTTP method, sends no body unless overridden, and builds
 * the URI from GetRequestBaseUri plus query parameters.
 */
using System;
using System.Linq;
using System.Net.Http;
using Tortevik.Rest;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal abstract class RequestBase : RestRequest
{
	private readonly HttpMethod _httpMethod;

	public abstract string GetRequestBaseUri();

	protected RequestBase(HttpMethod httpMethod)
	{
		_httpMethod = httpMethod;
	}

	public override HttpMethod GetHttpMethod() => _httpMethod;

	public override string? GetRequestUri()
	{
		// Null values give a bare key; others are escaped, so login,id,name becomes
		// login%2Cid%2Cname.
		var uriBuilder = new UriBuilder(GetRequestBaseUri()) {
			Query = string.Join('&', EnumerateQueryParams().Select(p => p.Value == null ? p.Key : $"{p.Key}={Uri.EscapeDataString(p.Value)}")),
		};

		return uriBuilder.ToString();
	}
	
	protected override HttpContent? CreateContent() => null;
}
