/*
 * Shared JSON options that leave out null properties, so unset optional request fields are not
 * sent.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2;

internal static class BackblazeB2Helper
{
    public static readonly JsonSerializerOptions JsonSerializerOptionsDefault = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
}
