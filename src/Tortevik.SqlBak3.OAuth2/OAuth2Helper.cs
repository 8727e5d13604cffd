/*
 * Builds OAuth2 authorization URLs, exchanges authorization codes and refresh tokens for access
 * tokens, and fetches account details for the OneDrive (personal and business), Google Drive,
 * Dropbox, Box and Yandex Disk storage types. The four public methods switch on StorageTypeEnum
 * and hand off to private per-provider methods. Each network method builds a provider-specific
 * request object, sends it through RequestHeadersAsync with RetriesCount, checks the response with
 * EnsureSuccessAsync using that provider's error shape, and then deserializes the JSON body. The
 * URL builders start from the shared parameters in GetAuthorizationQuery and add provider options
 * read from OAuth2Settings, with defaults when those options are absent. The OneDrive code
 * exchange also checks the drive type, and the refresh path keeps the caller's refresh token when
 * the provider sends none back.
 */
using System.Collections.Specialized;
using System.Net.Http;
using System.Text.Json;
using System.Web;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.SqlBak3.OAuth2.Data;
using Tortevik.SqlBak3.OAuth2.Interaction;
using Tortevik.Common;
using Tortevik.Utils;
using Tortevik.Rest;

namespace Tortevik.SqlBak3.OAuth2;

/// <summary>
/// Holds no state beyond the injected HttpClient and logger, so each call depends only on its
/// arguments and the remote responses.
/// </summary>
public sealed class OAuth2Helper
{
    /// <summary>
    /// Of the Box endpoints, only the authorization URI is used directly in this class; the
    /// constants are internal, so other types in the assembly can also read them.
    /// </summary>
    internal const string BoxTokenUri = "https://api.box.com/oauth2/token";
    internal const string BoxAuthorizationUri = "https://account.box.com/api/oauth2/authorize";
    internal const string BoxUserInfoUri = "https://api.box.com/2.0/users/me";

    /// <summary>
    /// Every provider call passes this value to RequestHeadersAsync; most methods copy it into a
    /// local const of the same value before use.
    /// </summary>
    private const int RetriesCount = 6;

    private readonly HttpClient _httpClient;
    private readonly ILogger _logger;

    internal const string DropboxTokenUri = "https://api.dropboxapi.com/oauth2/token";
    internal const string DropboxAuthorizationUri = "https://www.dropbox.com/oauth2/authorize";
    internal const string DropboxUserInfoUri = "https://api.dropboxapi.com/2/users/get_current_account";

    internal const string GoogleDriveTokenUri = "https://oauth2.googleapis.com/token";
    internal const string GoogleDriveAuthorizationUri = "https://accounts.google.com/o/oauth2/v2/auth";
    internal const string GoogleDriveUserInfoUri = "https://www.googleapis.com/drive/v3/about";

    internal const string OneDriveTokenUriTemplate = "https://login.microsoftonline.com/{tenant}/oauth2/v2.0/token";
    internal const string OneDriveAuthorizationUriTemplate = "https://login.microsoftonline.com/{tenant}/oauth2/v2.0/authorize";
    internal const string OneDriveDriveInfoUri = "https://graph.microsoft.com/v1.0/me/drive";
    internal const string OneDriveUserInfoUri = "https://graph.microsoft.com/v1.0/me";
    /// <summary>
    /// Tenant used for OneDrivePersonal, and the fallback for OneDriveBusiness when no usable
    /// "tenant" parameter is set.
    /// </summary>
    internal const string OneDriveTenantDefault = "common";

    internal const string YandexDiskTokenUri = "https://oauth.yandex.ru/token";
    internal const string YandexDiskAuthorizationUri = "https://oauth.yandex.ru/authorize";
    internal const string YandexDiskUserInfoUri = "https://cloud-api.yandex.net/v1/disk";

    /// <summary>
    /// Neither argument is checked here. Logging goes through _logger?., so a null logger only
    /// silences traces, while a null HttpClient fails on the first request.
    /// </summary>
    public OAuth2Helper(HttpClient httpClient, ILogger<OAuth2Helper> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// Produces the parameters common to every provider. ParseQueryString on an empty string
    /// returns a collection whose ToString URL-encodes and joins the pairs. For example, ClientId
    /// "abc", Scope "files" and no redirect URI yield
    /// "response_type=code&amp;client_id=abc&amp;scope=files". A null ClientId throws DevException,
    /// while an empty one is still added. Scope and redirect_uri are skipped when null or empty,
    /// and state is skipped when it is missing or whitespace.
    /// </summary>
    static NameValueCollection GetAuthorizationQuery(OAuth2Settings settings)
    {
        var query = HttpUtility.ParseQueryString(string.Empty);
        query.Add("response_type", "code");
        query.Add("client_id", settings.ClientId ?? throw new DevException("\"ClientId\" is required."));

        if (!string.IsNullOrEmpty(settings.Scope))
        {
            query.Add("scope", settings.Scope);
        }

        if (!string.IsNullOrEmpty(settings.RedirectUri))
        {
            query.Add("redirect_uri", settings.RedirectUri);
        }

        if (settings.TryGetParamAsString("state", out var state) && !string.IsNullOrWhiteSpace(state))
        {
            query.Add("state", state);
        }

        return query;
    }

    /// <summary>
    /// Does nothing on a success status and reads no content, so the body is left for the caller's
    /// deserialization. On a failure status it tries to read the body as the provider's error type;
    /// if that yields an object, a plain Exception carrying its message is thrown. Otherwise
    /// EnsureSuccessStatusCode raises the standard HttpRequestException for the status code.
    /// </summary>
    static async Task EnsureSuccessAsync<TError>(HttpResponseMessage response, CancellationToken cancellationToken)
        where TError : class, IErrorData
    {
        if (!response.IsSuccessStatusCode)
        {
            IErrorData? error;
            try
            {
                // Any exception while reading or parsing the error body, such as a non-JSON error
                // page, is dropped so that the status-code exception below is thrown instead.
                error = await response.ReadContentAsJsonAsync<TError>(cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                error = null;
            }

            if (error != null)
            {
                throw new Exception(error.GetErrorMessage());
            }

            response.EnsureSuccessStatusCode();
        }
    }
    
    /// <summary>
    /// Synchronous and makes no network call. Both OneDrive types share one builder, which receives
    /// the storage type so it can pick the tenant. Any other enum value throws DevException.
    /// </summary>
    public string GetAuthorizationUri(StorageTypeEnum storageType, OAuth2Settings settings)
    {
        _logger?.LogTrace("Build authorization Url for \"{storageType}\".", storageType);
        return storageType switch
        {
            StorageTypeEnum.OneDrivePersonal => GetOneDriveAuthorizationUri(storageType, settings),
            StorageTypeEnum.OneDriveBusiness => GetOneDriveAuthorizationUri(storageType, settings),
            StorageTypeEnum.GoogleDrive => GetGoogleDriveAuthorizationUri(settings),
            StorageTypeEnum.Dropbox => GetDropboxAuthorizationUri(settings),
            StorageTypeEnum.Box => GetBoxAuthorizationUri(settings),
            StorageTypeEnum.YandexDisk => GetYandexDiskAuthorizationUri(settings),
            _ => throw new DevException($"Unknown or unsupported storage type \"{storageType}\".")
        };        
    }

    /// <summary>
    /// Box adds nothing beyond the common query, so the URL is the authorization endpoint plus
    /// response_type, client_id and any scope, redirect_uri or state.
    /// </summary>
    static string GetBoxAuthorizationUri(OAuth2Settings settings)
    {
        var query = GetAuthorizationQuery(settings);
        var uriBuilder = new UriBuilder(BoxAuthorizationUri)
        {
            Query = query.ToString()
        };

        return uriBuilder.ToString();
    }

    /// <summary>
    /// Not async: it returns the provider task directly. An unsupported storage type therefore
    /// throws DevException at the call itself, not when the returned task is awaited.
    /// </summary>
    public Task<IOAuth2TokenInfo> GetAccessTokenAsync(StorageTypeEnum storageType, string authorizationCode, OAuth2Settings settings, CancellationToken cancellationToken = default)
    {
        _logger?.LogTrace("Get access token by athorization code for \"{storageType}\".", storageType);
        return storageType switch
        {
            StorageTypeEnum.OneDrivePersonal => GetOneDriveAccessTokenAsync(storageType, authorizationCode, settings, cancellationToken),
            StorageTypeEnum.OneDriveBusiness => GetOneDriveAccessTokenAsync(storageType, authorizationCode, settings, cancellationToken),
            StorageTypeEnum.GoogleDrive => GetGoogleDriveAccessTokenAsync(authorizationCode, settings, cancellationToken),
            StorageTypeEnum.Dropbox => GetDropboxAccessTokenAsync(authorizationCode, settings, cancellationToken),
            StorageTypeEnum.Box => GetBoxAccessTokenAsync(authorizationCode, settings, cancellationToken),
            StorageTypeEnum.YandexDisk => GetYandexDiskAccessTokenAsync(authorizationCode, settings, cancellationToken),
            _ => throw new DevException($"Unknown or unsupported storage type \"{storageType}\".")
        };        
    }

    /// <summary>
    /// Provider token and user-info methods share this sequence: build the request, send it with
    /// retries, run EnsureSuccessAsync with the provider error type, then read the body as the
    /// response data type. The result is returned through the IOAuth2TokenInfo interface. The using
    /// declaration disposes the response once the body has been read.
    /// </summary>
    async Task<IOAuth2TokenInfo> GetBoxAccessTokenAsync(string authorizationCode, OAuth2Settings settings, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new GetBoxAccessTokenRequest(authorizationCode, settings);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<BoxErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<GetAccessTokenResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Unlike the other dispatchers this method is async, so an unsupported storage type surfaces
    /// as a faulted task rather than as a synchronous throw.
    /// </summary>
    public async Task<IOAuth2TokenInfo> RefreshAccessTokenAsync(StorageTypeEnum storageType, string refreshToken, OAuth2Settings settings, CancellationToken cancellationToken = default)
    {
        _logger?.LogTrace("Refresh access token for \"{storageType}\".", storageType);
        var task = storageType switch
        {
            StorageTypeEnum.OneDrivePersonal => RefreshOneDriveAccessTokenAsync(storageType, refreshToken, settings, cancellationToken),
            StorageTypeEnum.OneDriveBusiness => RefreshOneDriveAccessTokenAsync(storageType, refreshToken, settings, cancellationToken),
            StorageTypeEnum.GoogleDrive => RefreshGoogleDriveAccessTokenAsync(refreshToken, settings, cancellationToken),
            StorageTypeEnum.Dropbox => RefreshDropboxAccessTokenAsync(refreshToken, settings, cancellationToken),
            StorageTypeEnum.Box => RefreshBoxAccessTokenAsync(refreshToken, settings, cancellationToken),
            StorageTypeEnum.YandexDisk => RefreshYandexDiskAccessTokenAsync(refreshToken, settings, cancellationToken),
            _ => throw new DevException($"Unknown or unsupported storage type \"{storageType}\".")
        };

        Task<IOAuth2TokenInfo> task2 = task; 

        // The provider result is copied into the mutable OAuth2TokenInfo so that its RefreshToken
        // can be replaced below without changing the provider's object.
        var result = new OAuth2TokenInfo(await task2.ConfigureAwait(false));
        // Providers may return no new refresh token. A null or empty value is replaced with the
        // token the caller passed in, so the result can always be used for the next refresh. For
        // example, refreshing with "r1" and receiving no refresh_token returns RefreshToken "r1".
        if (string.IsNullOrEmpty(result.RefreshToken))
        {
            _logger?.LogTrace("New refresh token not received.");
            result.RefreshToken = refreshToken;
        }

        return result;
    }

    /// <summary>
    /// Same error type as the Box code exchange, but the body is read as
    /// RefreshAccessTokenResponseData instead of GetAccessTokenResponseData.
    /// </summary>
    async Task<IOAuth2TokenInfo> RefreshBoxAccessTokenAsync(string refreshToken, OAuth2Settings settings, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new RefreshBoxAccessTokenRequest(refreshToken, settings);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<BoxErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<RefreshAccessTokenResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Needs only a bearer access token and no OAuth2Settings. An unsupported storage type throws
    /// synchronously, as in GetAccessTokenAsync.
    /// </summary>
    public Task<IOAuth2UserInfo> GetUserInfoAsync(StorageTypeEnum storageType, string accessToken, CancellationToken cancellationToken = default)
    {
        _logger?.LogTrace("Get access token by athorization code for \"{storageType}\".", storageType);
        return storageType switch
        {
            StorageTypeEnum.OneDrivePersonal => GetOneDriveUserInfoAsync(accessToken, cancellationToken),
            StorageTypeEnum.OneDriveBusiness => GetOneDriveUserInfoAsync(accessToken, cancellationToken),
            StorageTypeEnum.GoogleDrive => GetGoogleDriveUserInfoAsync(accessToken, cancellationToken),
            StorageTypeEnum.Dropbox => GetDropboxUserInfoAsync(accessToken, cancellationToken),
            StorageTypeEnum.Box => GetBoxUserInfoAsync(accessToken, cancellationToken),
            StorageTypeEnum.YandexDisk => GetYandexDiskUserInfoAsync(accessToken, cancellationToken),
            _ => throw new DevException($"Unknown or unsupported storage type \"{storageType}\".")
        };
    }

    /// <summary>
    /// User-info failures are parsed as BoxApiErrorData, a different error shape from the
    /// BoxErrorData used for the token endpoint.
    /// </summary>
    async Task<IOAuth2UserInfo> GetBoxUserInfoAsync(string accessToken, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new GetBoxUserInfoRequest(accessToken);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<BoxApiErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<GetBoxUserInfoResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Dropbox adds token_access_type, locale and two force flags to the common query.
    /// </summary>
    static string GetDropboxAuthorizationUri(OAuth2Settings settings)
    {
        var query = GetAuthorizationQuery(settings);

        // If set to offline, you will receive a short-lived token. You will also receive a refresh token and the app key with the first response. You can then use the refresh token until it expires or is revoked by the user, and from that refresh token generate as many short-lived tokens as necessary. This makes offline access very useful for long-running unattended processes.

        // If set to online, you will only receive a short-lived token. This value is used by default, for all endpoints other than /token, so it's always safe to omit the parameter for them.
        
        if (settings.TryGetParamAsString("token_access_type", out var access_type) && !string.IsNullOrWhiteSpace(access_type))
        {
            query.Add("token_access_type", access_type);
        }
        else
        {
            // The offline default applies both when the parameter is missing and when it is
            // present but blank.
            query.Add("token_access_type", "offline");
        }

        // Locale is passed through only when it is non-blank; there is no default.
        if (settings.TryGetParamAsString("locale", out var locale) && !string.IsNullOrWhiteSpace(locale))
        {
            query.Add("locale", locale);
        }

        // The test is inverted: force_reapprove=true is sent when the parameter is absent or true,
        // and left out only when it is present and false.
        if (!settings.TryGetParamAsBool("force_reapprove", out var force_reapprove) || force_reapprove.Value)
        {
            query.Add("force_reapprove", "true");
        }

        // Opt-in: force_reauthentication is sent only when the parameter is present and true.
        if (settings.TryGetParamAsBool("force_reauthentication", out var force_reauthentication) && force_reauthentication.Value)
        {
            query.Add("force_reauthentication", "true");
        }

        var uriBuilder = new UriBuilder(DropboxAuthorizationUri)
        {
            Query = query.ToString()
        };

        return uriBuilder.ToString();
    }

    /// <summary>
    /// Token-endpoint errors are parsed as DropboxErrorData; the result is read with the same
    /// GetAccessTokenResponseData type the other providers use.
    /// </summary>
    async Task<IOAuth2TokenInfo> GetDropboxAccessTokenAsync(string authorizationCode, OAuth2Settings settings, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new GetDropboxAccessTokenRequest(authorizationCode, settings);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<DropboxErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<GetAccessTokenResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Same request and error handling as the Dropbox code exchange, but it sends the refresh token
    /// and reads RefreshAccessTokenResponseData.
    /// </summary>
    async Task<IOAuth2TokenInfo> RefreshDropboxAccessTokenAsync(string refreshToken, OAuth2Settings settings, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new RefreshDropboxAccessTokenRequest(refreshToken, settings);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<DropboxErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<RefreshAccessTokenResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// User-info errors use DropboxApiErrorData, separate from the token-endpoint error type.
    /// </summary>
    async Task<IOAuth2UserInfo> GetDropboxUserInfoAsync(string accessToken, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new GetDropboxUserInfoRequest(accessToken);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<DropboxApiErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<GetDropboxUserInfoResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Google Drive gets access_type, login_hint, prompt and include_granted_scopes on top of the
    /// common query.
    /// </summary>
    static string GetGoogleDriveAuthorizationUri(OAuth2Settings settings)
    {
        var query = GetAuthorizationQuery(settings);

        if (settings.TryGetParamAsString("access_type", out var access_type) && !string.IsNullOrWhiteSpace(access_type))
        {
            query.Add("access_type", access_type);
        }
        else
        {
            // A missing or blank access_type becomes "offline".
            query.Add("access_type", "offline");
        }

        if (settings.TryGetParamAsString("login_hint", out var login_hint) && !string.IsNullOrWhiteSpace(login_hint))
        {
            query.Add("login_hint", login_hint);
        }

        if (settings.TryGetParamAsString("prompt", out var prompt) && !string.IsNullOrWhiteSpace(prompt))
        {
            query.Add("prompt", prompt);
        }
        else
        {
            // The default asks for both account selection and consent. The space inside the value
            // is URL-encoded by the collection's ToString.
            query.Add("prompt", "select_account consent");
        }

        // include_granted_scopes is opt-in: it is sent only when the parameter is present and
        // true.
        if (settings.TryGetParamAsBool("include_granted_scopes", out var include_granted_scopes) && include_granted_scopes.Value)
        {
            query.Add("include_granted_scopes", "true");
        }

        var uriBuilder = new UriBuilder(GoogleDriveAuthorizationUri)
        {
            Query = query.ToString()
        };

        return uriBuilder.ToString();
    }

    /// <summary>
    /// Token errors are parsed as GoogleDriveErrorData and the result as
    /// GetAccessTokenResponseData.
    /// </summary>
    async Task<IOAuth2TokenInfo> GetGoogleDriveAccessTokenAsync(string authorizationCode, OAuth2Settings settings, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new GetGoogleDriveAccessTokenRequest(authorizationCode, settings);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<GoogleDriveErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<GetAccessTokenResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Mirrors the code exchange with the refresh request and RefreshAccessTokenResponseData.
    /// </summary>
    async Task<IOAuth2TokenInfo> RefreshGoogleDriveAccessTokenAsync(string refreshToken, OAuth2Settings settings, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new RefreshGoogleDriveAccessTokenRequest(refreshToken, settings);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<GoogleDriveErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<RefreshAccessTokenResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// User-info errors use GoogleDriveApiErrorData rather than the token-endpoint error type.
    /// </summary>
    async Task<IOAuth2UserInfo> GetGoogleDriveUserInfoAsync(string accessToken, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new GetGoogleDriveUserInfoRequest(accessToken);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<GoogleDriveApiErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<GetGoogleDriveUserInfoResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// OneDrivePersonal always gets "common", even if a "tenant" parameter is set. OneDriveBusiness
    /// uses the "tenant" parameter passed through NotNullOrWhiteSpace with "common" as the fallback
    /// argument, and gets "common" when the parameter is missing. Any other type throws
    /// DevException. For example, business with tenant "mytenant" yields "mytenant".
    /// </summary>
    internal static string GetOneDriveTenant(StorageTypeEnum storageType, OAuth2Settings settings)
    {
        return storageType switch
        {
            StorageTypeEnum.OneDrivePersonal => OneDriveTenantDefault,
            StorageTypeEnum.OneDriveBusiness => settings.TryGetParamAsString("tenant", out var tenant) ? 
                tenant.NotNullOrWhiteSpace(OneDriveTenantDefault) : OneDriveTenantDefault,
            _ => throw new DevException($"Unsupported storage type \"{storageType}\"."),
        };
    }

    static string GetOneDriveAuthorizationUri(StorageTypeEnum storageType, OAuth2Settings settings)
    {
        // The tenant is resolved before the query is built, so an unsupported storage type throws
        // before any settings are read.
        var tenant = GetOneDriveTenant(storageType, settings);
        var query = GetAuthorizationQuery(settings);

        if (settings.TryGetParamAsString("response_mode", out var response_mode) && !string.IsNullOrWhiteSpace(response_mode))
        {
            query.Add("response_mode", response_mode);
        }
        else
        {
            // A missing or blank response_mode becomes "query".
            query.Add("response_mode", "query");
        }

        if (settings.TryGetParamAsString("prompt", out var prompt) && !string.IsNullOrWhiteSpace(prompt))
        {
            query.Add("prompt", prompt);
        }
        else
        {
            // A missing or blank prompt becomes "select_account". This default is narrower than
            // Google's, which also asks for consent.
            query.Add("prompt", "select_account");
        }
        
        if (settings.TryGetParamAsString("login_hint", out var login_hint) && !string.IsNullOrWhiteSpace(login_hint))
        {
            query.Add("login_hint", login_hint);
        }

        // The tenant is substituted into the template by plain string replacement before
        // UriBuilder parses it.
        var uriBuilder = new UriBuilder(OneDriveAuthorizationUriTemplate.Replace("{tenant}", tenant))
        {
            Query = query.ToString()
        };

        return uriBuilder.ToString();        
    }

    /// <summary>
    /// This is the only code exchange that makes a second call. After the token arrives,
    /// CheckOneDriveTypeAsync uses it to confirm the drive type matches the requested storage type.
    /// On a mismatch the exception propagates and the token is not returned. Both personal and
    /// business token errors are parsed as OneDrivePersonalErrorData.
    /// </summary>
    async Task<IOAuth2TokenInfo> GetOneDriveAccessTokenAsync(StorageTypeEnum storageType, string authorizationCode, OAuth2Settings settings, CancellationToken cancellationToken)
    {
        var tenant = GetOneDriveTenant(storageType, settings);

        var request = new GetOneDriveAccessTokenRequest(tenant, authorizationCode, settings);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, RetriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<OneDrivePersonalErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<GetAccessTokenResponseData>(cancellationToken).ConfigureAwait(false);
        await CheckOneDriveTypeAsync(storageType, result, cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Uses the same tenant resolution and error type as the code exchange, but it does not check
    /// the drive type after refreshing.
    /// </summary>
    async Task<IOAuth2TokenInfo> RefreshOneDriveAccessTokenAsync(StorageTypeEnum storageType, string refreshToken, OAuth2Settings settings, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var tenant = GetOneDriveTenant(storageType, settings);

        var request = new RefreshOneDriveAccessTokenRequest(tenant, refreshToken, settings);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<OneDrivePersonalErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<RefreshAccessTokenResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// User-info errors are parsed as OneDriveApiErrorData; the request carries no tenant or
    /// storage type.
    /// </summary>
    async Task<IOAuth2UserInfo> GetOneDriveUserInfoAsync(string accessToken, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new GetOneDriveUserInfoRequest(accessToken);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<OneDriveApiErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<GetOneDriveUserInfoResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Maps the two OneDrive storage types to the drive-type strings compared in
    /// CheckOneDriveTypeAsync; any other value gives "unknown".
    /// </summary>
    static string ToOneDriveType(StorageTypeEnum storageType)
    {
        return storageType switch
        {
            StorageTypeEnum.OneDrivePersonal => "personal",
            StorageTypeEnum.OneDriveBusiness => "business",
            _ => "unknown"
        };
    }

    /// <summary>
    /// Fetches the drive description with the new access token and compares its DriveType with the
    /// expected string, ignoring case. For example, OneDriveBusiness accepts "Business" but throws
    /// InvalidOperationException for "personal". A null DriveType never equals the expected string,
    /// so it also throws.
    /// </summary>
    async Task CheckOneDriveTypeAsync(StorageTypeEnum storageType, IOAuth2TokenInfo tokenInfo, CancellationToken cancellationToken)
    {
        _logger?.LogTrace("Check drive type for \"{storageType}\".", storageType);

        var requiredDriveType = ToOneDriveType(storageType);

        const int retriesCount = RetriesCount;

        var request = new GetOneDriveTypeRequest(tokenInfo.AccessToken);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<OneDrivePersonalErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var responseData = await responseMessage.ReadContentAsJsonAsync<GetOneDriveTypeResponseData>(cancellationToken).ConfigureAwait(false);
        if (!string.Equals(responseData.DriveType, requiredDriveType, StringComparison.InvariantCultureIgnoreCase))
        {
            throw new InvalidOperationException($"Unexpected OneDrive type \"{responseData.DriveType}\". Expected \"{requiredDriveType}\".");
        }
    }

    /// <summary>
    /// Yandex Disk passes device_id, device_name, login_hint and optional_scope through only when
    /// they are non-blank, and adds force_confirm.
    /// </summary>
    static string GetYandexDiskAuthorizationUri(OAuth2Settings settings)
    {
        var query = GetAuthorizationQuery(settings);

        if (settings.TryGetParamAsString("device_id", out var device_id) && !string.IsNullOrWhiteSpace(device_id))
        {
            query.Add("device_id", device_id);
        }

        if (settings.TryGetParamAsString("device_name", out var device_name) && !string.IsNullOrWhiteSpace(device_name))
        {
            query.Add("device_name", device_name);
        }

        if (settings.TryGetParamAsString("login_hint", out var login_hint) && !string.IsNullOrWhiteSpace(login_hint))
        {
            query.Add("login_hint", login_hint);
        }

        // The test is inverted, as with Dropbox's force_reapprove: force_confirm=yes is sent
        // unless the parameter is present and false.
        if (!settings.TryGetParamAsBool("force_confirm", out var force_confirm) || force_confirm.Value)
        {
            query.Add("force_confirm", "yes");
        }

        if (settings.TryGetParamAsString("optional_scope", out var optional_scope) && !string.IsNullOrWhiteSpace(optional_scope))
        {
            query.Add("optional_scope", optional_scope);
        }

        var uriBuilder = new UriBuilder(YandexDiskAuthorizationUri)
        {
            Query = query.ToString()
        };

        return uriBuilder.ToString();
    }

    /// <summary>
    /// Token errors are parsed as YandexDiskErrorData and the result as GetAccessTokenResponseData.
    /// </summary>
    async Task<IOAuth2TokenInfo> GetYandexDiskAccessTokenAsync(string authorizationCode, OAuth2Settings settings, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new GetYandexDiskAccessTokenRequest(authorizationCode, settings);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<YandexDiskErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<GetAccessTokenResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Same error type as the code exchange; the body is read as RefreshAccessTokenResponseData.
    /// </summary>
    async Task<IOAuth2TokenInfo> RefreshYandexDiskAccessTokenAsync(string refreshToken, OAuth2Settings settings, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new RefreshYandexDiskAccessTokenRequest(refreshToken, settings);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<YandexDiskErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<RefreshAccessTokenResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// User-info errors use YandexDiskApiErrorData rather than the token-endpoint error type.
    /// </summary>
    async Task<IOAuth2UserInfo> GetYandexDiskUserInfoAsync(string accessToken, CancellationToken cancellationToken)
    {
        const int retriesCount = RetriesCount;

        var request = new GetYandexDiskUserInfoRequest(accessToken);
        using var responseMessage = await _httpClient.RequestHeadersAsync(request, retriesCount, logger: _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync<YandexDiskApiErrorData>(responseMessage, cancellationToken).ConfigureAwait(false);
        var result = await responseMessage.ReadContentAsJsonAsync<GetYandexDiskUserInfoResponseData>(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// A settable copy of any IOAuth2TokenInfo, used by RefreshAccessTokenAsync so it can replace
    /// RefreshToken. The five members are assigned once in the constructor, so later changes to the
    /// source object do not show up here.
    /// </summary>
    class OAuth2TokenInfo : IOAuth2TokenInfo
    {
        public OAuth2TokenInfo(IOAuth2TokenInfo tokenInfo)
        {
            AccessToken = tokenInfo.AccessToken;
            TokenType = tokenInfo.TokenType;
            RefreshToken = tokenInfo.RefreshToken;
            CreatedAt = tokenInfo.CreatedAt;
            ExpiresAt = tokenInfo.ExpiresAt;
        }
        
        public string AccessToken { get; set; }
        
        public string TokenType { get; set; }
        
        public string? RefreshToken { get; set; }
        
        public DateTime CreatedAt { get; set; }
        
        public DateTime? ExpiresAt { get; set; }
    }
}
