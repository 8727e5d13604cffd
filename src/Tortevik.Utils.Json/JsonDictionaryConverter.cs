/*
 * Serializes dictionaries as JSON objects: property names come from a separately chosen key
 * converter, and values go through the serializer with the current options. The factory resolves
 * the key converter type into a JsonConverter<TKey>. It then builds an InnerConverter closed over
 * the requested dictionary type, which reads into a new Dictionary<TKey, TValue> and writes each
 * entry as a name and a value.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Tortevik.Utils.Json;
internal class JsonDictionaryConverter<TKey, TValue> : JsonConverterFactory
{
 private readonly Type _keyConverterType;
 public JsonDictionaryConverter(Type keyConverterType)
 {
  _keyConverterType = keyConverterType;
 }
 /// <summary>
 /// Uses the same unwrapping as for items: factories are asked for a TKey converter until a
 /// concrete one remains, and a factory that refuses TKey ends in InvalidOperationException.
 /// </summary>
 private JsonConverter<TKey> CreateKeyConverter(JsonSerializerOptions options)
 {
  object keyConverter = Activator.CreateInstance(_keyConverterType);
  while (keyConverter is JsonConverterFactory converterFactory)
  {
   if (!converterFactory.CanConvert(typeof(TKey)))
   {
    keyConverter = null;
   }
   else
   {
    keyConverter = converterFactory.CreateConverter(typeof(TKey), options);
   }
  }
  return keyConverter as JsonConverter<TKey> ?? throw new InvalidOperationException(string.Format(JsonStrings.FailedToCreateKeyConverter1, _keyConverterType));
 }
 public override bool CanConvert(Type typeToConvert)
 {
  return typeof(IDictionary<TKey, TValue>).IsAssignableFrom(typeToConvert);
 }
 public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
 {
  if (typeof(IDictionary<TKey, TValue>).IsAssignableFrom(typeToConvert))
  {
   // InnerConverter is nested in a generic class, so its open type takes three arguments: TKey,
   // TValue and the requested dictionary type.
   return Activator.CreateInstance(typeof(JsonDictionaryConverter<,>.InnerConverter<>).MakeGenericType(typeof(TKey), typeof(TValue), typeToConvert), CreateKeyConverter(options)) as JsonConverter;
  }
  return null;
 }
 protected class InnerConverter<TDictionary> : JsonConverter<TDictionary> where TDictionary : class, IDictionary<TKey, TValue>
 {
  private readonly JsonConverter<TKey> _keyConverter;
  public InnerConverter(JsonConverter<TKey> keyConverter)
  {
   _keyConverter = keyConverter;
  }
  public override TDictionary Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
  {
   Dictionary<TKey, TValue> dictionary;
   switch (reader.TokenType)
   {
   case JsonTokenType.Null:
   {
    dictionary = null;
    break;
   }
   case JsonTokenType.StartObject:
   {
    dictionary = new Dictionary<TKey, TValue>();
    while (reader.Read())
    {
     if (reader.TokenType == JsonTokenType.EndObject)
     {
      break;
     }
     if (reader.TokenType == JsonTokenType.PropertyName)
     {
      // The key converter reads the name, and Deserialize then advances through the property
      // value. A null key or value throws JsonException, and a repeated key makes Dictionary.Add
      // throw ArgumentException.
      TKey key = _keyConverter.ReadAsPropertyName(ref reader, typeof(TKey), options) ?? throw new JsonException();
      TValue? value = JsonSerializer.Deserialize<TValue>(ref reader, options) ?? throw new JsonException();
      dictionary.Add(key, value);
     }
    }
    break;
   }
   default:
   {
    throw ConverterHelper.CreateInvalidTokenTypeJsonException(reader.TokenType, JsonTokenType.StartObject);
   }
   }
   return dictionary as TDictionary;
  }
  public override void Write(Utf8JsonWriter writer, TDictionary value, JsonSerializerOptions options)
  {
   writer.WriteStartObject();
   foreach (KeyValuePair<TKey, TValue> item in value)
   {
    _keyConverter.WriteAsPropertyName(writer, item.Key, options);
    // Each value is first serialized to a string and then written raw with validation on, so
    // malformed value JSON is rejected before it is appended.
    string valueJson = JsonSerializer.Serialize<TValue>(item.Value, options);
    writer.WriteRawValue(valueJson, skipInputValidation: false);
   }
   writer.WriteEndObject();
  }
 }
}
