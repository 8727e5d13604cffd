/*
 * Token response of the code exchange, parsed entirely by TokenData.
 */
using Tortevik.SqlBak3.OAuth2.Data;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetAccessTokenResponseData : TokenData
{
}
