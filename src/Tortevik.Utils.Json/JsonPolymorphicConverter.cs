/*
 * Handles polymorphic classes whose derived types are declared with JsonKnownTypeAttribute on T.
 * Reading takes the discriminator property's value, looks it up in a lazily built map from
 * discriminator to derived type, and deserializes the object as that type. Writing builds
 * JsonPolymorphismOptions from the same map so that the serializer emits the discriminator. The
 * discriminator property name is given through the constructor, and
 * GetTypeDiscriminatorPropertyName passes "$type" as its fallback.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
namespace Tortevik.Utils.Json;
public class JsonPolymorphicConverter<T> : JsonConverter<T> where T : class
{
 private readonly object _lock = new();
 protected string TypeDiscriminatorPropertyName { get; }
 protected bool IgnoreCase { get; }
 private Dictionary<string, Type> _derivedTypesMap;
 public JsonPolymorphicConverter(string typeDiscriminatorPropertyName, bool ignoreCase)
 {
  TypeDiscriminatorPropertyName = typeDiscriminatorPropertyName;
  IgnoreCase = ignoreCase;
 }
 public JsonPolymorphicConverter()
  : this((string)null, ignoreCase: false)
 {
 }
 protected virtual string GetTypeDiscriminatorPropertyName() => TypeDiscriminatorPropertyName.NotNullOrWhiteSpace("$type");
 private Dictionary<string, Type> GetDerivedTypesMap()
 {
  // Uses double-checked locking: the map is built once under _lock and assigned to the field only
  // after it is filled.
  if (_derivedTypesMap == null)
  {
   lock (_lock)
   {
    if (_derivedTypesMap == null)
    {
     // With IgnoreCase set, "Cat" and "cat" select the same derived type.
     StringComparer comparer = (IgnoreCase ? StringComparer.InvariantCultureIgnoreCase : StringComparer.InvariantCulture);
     Dictionary<string, Type> dictionary = new Dictionary<string, Type>(comparer);
     JsonKnownTypeAttribute[] attributes = typeof(T).GetCustomAttributes<JsonKnownTypeAttribute>().ToArray();
     foreach (JsonKnownTypeAttribute attribute in attributes)
     {
      // An attribute with no discriminators falls back to a single empty string, and that empty
      // key matches a null discriminator value when reading.
      string[] discriminators = attribute.TypeDiscriminators.NotNullOrEmpty(new string[1] { string.Empty }).ToArray();
      foreach (string discriminator in discriminators)
      {
       // The same discriminator listed twice for one type is skipped, while the same discriminator
       // given to two different types throws InvalidOperationException.
       if (dictionary.TryGetValue(discriminator, out var type))
       {
        if (type == attribute.DerivedType)
        {
         continue;
        }
        throw new InvalidOperationException($"Derived type with discriminator value \"{discriminator}\" already defined.\r\nPolymorphic type: \"{typeof(T)}\".");
       }
       dictionary[discriminator] = attribute.DerivedType;
      }
     }
     _derivedTypesMap = dictionary;
    }
   }
  }
  return _derivedTypesMap;
 }
 private JsonPolymorphismOptions GetJsonPolymorphismOptions()
 {
  // Unknown discriminators on input and unregistered runtime types on output both fail instead of
  // falling back to T.
  JsonPolymorphismOptions options = new JsonPolymorphismOptions
  {
   TypeDiscriminatorPropertyName = GetTypeDiscriminatorPropertyName(),
   IgnoreUnrecognizedTypeDiscriminators = false,
   UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization
  };
  Dictionary<string, Type> map = GetDerivedTypesMap();
  // Each derived type is registered once, with the first key the map yields for it, so that key is
  // the discriminator written even when the type accepts several.
  Type[] knownTypes = map.Values.Distinct().ToArray();
  Type[] array = knownTypes;
  foreach (Type knownType in array)
  {
   string discriminator = map.Where((KeyValuePair<string, Type> p) => p.Value == knownType).Select((KeyValuePair<string, Type> p) => p.Key).First();
   options.DerivedTypes.Add(new JsonDerivedType(knownType, discriminator));
  }
  return options;
 }
 public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
 {
  if (reader.TokenType == JsonTokenType.Null)
  {
   return null;
  }
  if (reader.TokenType != JsonTokenType.StartObject)
  {
   throw ConverterHelper.CreateInvalidTokenTypeJsonException(reader.TokenType, JsonTokenType.StartObject);
  }
  Type typeofT;
  try
  {
   string discriminatorPropertyName = GetTypeDiscriminatorPropertyName();
   // A null discriminator value is looked up as the empty string.
   string discriminatorPropertyValue = ConverterHelper.GetPropertyValue(ref reader, discriminatorPropertyName) ?? string.Empty;
   if (!GetDerivedTypesMap().TryGetValue(discriminatorPropertyValue, out typeofT))
   {
    throw new InvalidOperationException($"Could not determine derived type for discriminator value \"{discriminatorPropertyValue}\".\r\nPolymorphic type: \"{typeof(T)}\".");
   }
  }
  catch (Exception inner) when (!(inner is JsonException))
  {
   throw new JsonException(null, inner);
  }
  return JsonSerializer.Deserialize(ref reader, typeofT, options) as T;
 }
 public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
 {
  Type typeofValue = value?.GetType();
  if (!(typeofValue == null))
  {
   // Fresh type metadata for T, carrying the polymorphism options, is built on every write of a
   // non-null value; a null value writes nothing here.
   JsonTypeInfo<T> typeInfo = JsonTypeInfo.CreateJsonTypeInfo<T>(options);
   typeInfo.PolymorphismOptions = GetJsonPolymorphismOptions();
   JsonSerializer.Serialize(writer, value, typeInfo);
  }
 }
}
