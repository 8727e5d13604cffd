using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Tortevik.Rest;

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

/// <summary>
/// Base for every call: holds URI, method and token, and serializes the subclass properties as the
/// JSON body with the shared options.
/// </summary>
internal abstract class B2RequestBase : RestRequest
{
    private readonly string _uri;
    private readonly HttpMethod _httpMethod;
    private readonly string _authorizationToken;

    protected B2RequestBase(string uri, HttpMethod httpMethod, string authorizationToken)
    {
        _uri = uri;
        _httpMethod = httpMethod;
        _authorizationToken = authorizationToken;
    }

    public override string GetRequestUri() => _uri;

    public override HttpMethod GetHttpMethod() => _httpMethod;

    protected override HttpContent CreateContent() =>
        CreateJsonContent(BackblazeB2Helper.JsonSerializerOptionsDefault);

    [SuppressMessage("ReSharper", "CommentTypo")]
    public override HttpRequestMessage CreateRequestMessage(HttpContent? content = null)
    {
        var requestMessage = base.CreateRequestMessage(content);

        // The raw token is added as-is, with no scheme word before it.
        try
        {
            // The Request Requirements:
            //  • Begin with the literal string Authorization (case-insensitive)
            //  • Have nothing to the left of the Authorization word (no useless white space at the start)
            //  • Have the authorizationToken to the right of the Authorization word, separated by a single blank
            requestMessage.Headers.TryAddWithoutValidation("Authorization", _authorizationToken);
        }
        catch
        {
            // Disposes the half-built message and its content when adding the header throws, since
            // the caller never receives it.
            requestMessage.Dispose();

            throw;
        }

        return requestMessage;
    }
}
