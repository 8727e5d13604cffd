/*
 * Shared serializer options accept trailing commas and write indented JSON, next to the
 * discriminator name.
 */
using System.Text.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC;

internal class JsonHelper
{
    public const string TypeDiscriminator = "type";
        
    public static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        AllowTrailingCommas = true,
        WriteIndented = true
    };
}
