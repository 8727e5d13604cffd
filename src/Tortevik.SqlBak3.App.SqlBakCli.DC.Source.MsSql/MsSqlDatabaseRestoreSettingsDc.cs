using System.Text.Json.Serialization;
using Tortevik.Utils;
using Tortevik.Utils.Json;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MsSql;

/// <summary>
/// Class holds mssq restore job source database settings.
/// </summary>
internal class MsSqlDatabaseRestoreSettingsDc : AbstractObjectRestoreSettingsDc
{
    public const string Files_JsonProperty = "files";

    /// <summary>
    /// Gets restore database files.
    /// When defined, they replace original data files.
    /// </summary>
    [JsonPropertyName(Files_JsonProperty)]
    public MsSqlDatabaseFileSettingsDc[] DbFiles { get; init; } = null;


    /// <inheritdoc />
    public override IEnumerable<JsonValidationResult> Validate(string path)
    {
        // Base results come first, then file results in array order.
        foreach (JsonValidationResult vr in base.Validate(path))
        {
            yield return vr;
        }

        // A null or empty file list is allowed and adds no results.
        if (!DbFiles.IsNullOrEmpty())
        {
            for (int i = 0; i < DbFiles.Length; i++)
            {
                // For index 2 the item segment is "files[2]", combined with the parent path, so
                // each result points at its own entry.
                string itemPath = JsonValidationHelper.CombineJsonPath(path, $"{Files_JsonProperty}[{i:d}]");
                foreach (JsonValidationResult vr in DbFiles[i].Validate(itemPath))
                {
                    yield return vr;
                }
            }
        }
    }
}
