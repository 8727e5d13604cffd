/*
 * Tests the OAuth2 token provider's refresh behaviour through a subclass that counts refreshes.
 * Also checks the HTTP messages built for the Box token refresh and for the OneDrive user-info
 * request.
 */
using System.Web;
using Microsoft.Extensions.Logging.Abstractions;
using Tortevik.SqlBak3.App.OAuth2;
using Tortevik.SqlBak3.OAuth2;
using Tortevik.SqlBak3.OAuth2.Interaction;

namespace SqlBakCli.Tests;

public class OAuth2Tests
{
	/// <summary>
	/// CreatedAt is always the current time; only the access token and its expiry vary.
	/// </summary>
	private sealed record TokenInfo(string AccessToken, DateTime? ExpiresAt, string TokenType = "Bearer", string? RefreshToken = "r") : IOAuth2TokenInfo
	{
		public DateTime CreatedAt => DateTime.UtcNow;
	}

	/// <summary>
	/// The first request returns a token that expires in one minute. Each refresh increments
	/// Refreshes and returns new1, new2 and so on, valid for one hour.
	/// </summary>
	private sealed class CountingProvider() : AbstractOAuth2TokenProvider(NullLogger.Instance)
	{
		public int Refreshes;

		protected override Task<IOAuth2TokenInfo> RequestTokenInfoAsync(string storageId, CancellationToken cancellationToken) =>
			Task.FromResult<IOAuth2TokenInfo>(new TokenInfo("old", DateTime.UtcNow.AddMinutes(1)));

		protected override Task<IOAuth2TokenInfo> RefreshTokenInfoAsync(string storageId, IOAuth2TokenInfo tokenInfo, CancellationToken cancellationToken) =>
			Task.FromResult<IOAuth2TokenInfo>(new TokenInfo("new" + ++Refreshes, DateTime.UtcNow.AddHours(1)));
	}

	[Fact]
	public async Task RefreshesATokenAboutToExpireOnce()
	{
		var provider = new CountingProvider();
		var storageId = Guid.NewGuid().ToString();

		// A token one minute from expiry is refreshed on first use. The second call reuses the
		// hour-long token, so only one refresh happens.
		Assert.Equal("new1", await provider.GetAccessTokenAsync(storageId));
		Assert.Equal("new1", await provider.GetAccessTokenAsync(storageId));
		Assert.Equal(1, provider.Refreshes);
	}

	[Fact]
	public async Task RequestsPutFormFieldsInTheBodyAndQueryParamsInTheUri()
	{
		// The space and "&" in the secret check that form encoding survives a round trip.
		var settings = new OAuth2Settings { ClientId = "id", ClientSecret = "a b&c", Scope = "files", RedirectUri = "http://localhost/cb" };
		using var refresh = new RefreshBoxAccessTokenRequest("rt", settings).CreateRequestMessage();
		var form = HttpUtility.ParseQueryString(await refresh.Content!.ReadAsStringAsync());

		Assert.Equal(HttpMethod.Post, refresh.Method);
		Assert.Equal(OAuth2Helper.BoxTokenUri, refresh.RequestUri!.ToString());
		Assert.Equal("application/x-www-form-urlencoded", refresh.Content.Headers.ContentType!.MediaType);
		// Only these four fields are sent; scope and redirect_uri do not appear in the form.
		Assert.Equal(["client_id=id", "client_secret=a b&c", "grant_type=refresh_token", "refresh_token=rt"],
			form.AllKeys.Order().Select(k => $"{k}={form[k]}"));
		// The client credentials go in the body, not in a header.
		Assert.Empty(refresh.Headers);

		using var userInfo = new GetOneDriveUserInfoRequest("token").CreateRequestMessage();
		// The commas in $select are percent-encoded as %2C.
		Assert.Equal("https://graph.microsoft.com/v1.0/me?$select=id%2Cmail%2CuserPrincipalName%2CdisplayName", userInfo.RequestUri!.AbsoluteUri);
		Assert.Equal("Bearer token", userInfo.Headers.Authorization!.ToString());
		Assert.Null(userInfo.Content);
	}
}
