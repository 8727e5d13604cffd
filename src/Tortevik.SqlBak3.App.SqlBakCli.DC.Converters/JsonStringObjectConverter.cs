using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Converters;

/// <summary>
/// Reads a <typeparamref name="T"/> from a plain string, which goes to its one-string constructor (e.g. a database name),
/// or from a JSON object with its properties.
/// </summary>
internal class JsonStringObjectConverter<T> : JsonConverter<T> where T : class
{
    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                return null;

            case JsonTokenType.String:
                return (T)Activator.CreateInstance(typeof(T), reader.GetString())!;

            case JsonTokenType.StartObject:
                // The type's own converter is this one, so its properties are set one by one.
                var value = (T)Activator.CreateInstance(typeof(T), new object?[] { null })!;
                var properties = typeof(T).GetProperties().Where(p => p.CanWrite)
                    .ToDictionary(p => p.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? p.Name);
                using (var document = JsonDocument.ParseValue(ref reader))
                {
                    foreach (var property in document.RootElement.EnumerateObject())
                    {
                        if (properties.TryGetValue(property.Name, out var propertyInfo))
                        {
                            propertyInfo.SetValue(value, property.Value.Deserialize(propertyInfo.PropertyType, options));
                        }
                    }
                }
                return value;

            default:
                throw ConverterHelper.CreateInvalidTokenTypeJsonException(reader.TokenType, JsonTokenType.String);
        }
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        => throw new NotSupportedException();
}
