/*
 * Gives the account authorization response its own type without adding members.
 */
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;

#nullable enable

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

internal class B2AuthorizeAccountResponseData : B2AuthorizationData
{
}
