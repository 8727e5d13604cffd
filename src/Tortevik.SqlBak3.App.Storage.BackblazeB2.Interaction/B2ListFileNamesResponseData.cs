/*
 * One page of a file-name listing. NextFileName is nullable and holds the continuation name from
 * the reply, or null when the JSON gives null or omits it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-list-file-names
internal class B2ListFileNamesResponseData
{
    [JsonPropertyName("files")]
    public IEnumerable<B2FileData> Files { get; init; } = null!;

    [JsonPropertyName("nextFileName")]
    public string? NextFileName { get; init; }
}
