/*
 * Serializes collections of T as JSON arrays, sending each element through a separately chosen
 * item converter instead of the options' default converter for T. The factory holds only the item
 * converter type. CreateConverter resolves that type into a JsonConverter<T> and gives it to
 * InnerConverter, which reads and writes the array. Arrays get an InnerConverter over T[], and
 * lists and other enumerables get one over List<T>.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Tortevik.Utils.Json;
internal class JsonArrayConverter<T> : JsonConverterFactory
{
 private readonly Type _itemConverterType;
 public JsonArrayConverter(Type itemConverterType)
 {
  _itemConverterType = itemConverterType;
 }
 /// <summary>
 /// Creates the item converter type with its parameterless constructor and unwraps factories until
 /// a concrete converter remains. A factory that rejects T yields null, which ends the loop and
 /// leads to the InvalidOperationException below.
 /// </summary>
 private JsonConverter<T> CreateItemConverter(JsonSerializerOptions options)
 {
  object itemConverter = Activator.CreateInstance(_itemConverterType);
  while (itemConverter is JsonConverterFactory converterFactory)
  {
   if (!converterFactory.CanConvert(typeof(T)))
   {
    itemConverter = null;
   }
   else
   {
    itemConverter = converterFactory.CreateConverter(typeof(T), options);
   }
  }
  return itemConverter as JsonConverter<T> ?? throw new InvalidOperationException(string.Format(JsonStrings.FailedToCreateItemConverter1, _itemConverterType));
 }
 public override bool CanConvert(Type typeToConvert)
 {
  return typeof(IList<T>).IsAssignableFrom(typeToConvert) || typeof(T[]).IsAssignableFrom(typeToConvert) || typeof(IEnumerable<T>).IsAssignableFrom(typeToConvert);
 }
 public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
 {
  // Array types are checked first so that T[] is rebuilt as an array, because the IEnumerable<T>
  // test in the next branch would also match T[] and produce a List<T>.
  if (typeof(T[]).IsAssignableFrom(typeToConvert))
  {
   return Activator.CreateInstance(typeof(InnerConverter<T[]>), CreateItemConverter(options)) as JsonConverter;
  }
  if (typeof(IList<T>).IsAssignableFrom(typeToConvert) || typeof(IEnumerable<T>).IsAssignableFrom(typeToConvert))
  {
   return Activator.CreateInstance(typeof(InnerConverter<List<T>>), CreateItemConverter(options)) as JsonConverter;
  }
  return null;
 }
 protected class InnerConverter<TEnumerable> : JsonConverter<TEnumerable> where TEnumerable : class, IEnumerable<T>
 {
  private readonly JsonConverter<T> _itemConverter;
  public InnerConverter(JsonConverter<T> itemConverter)
  {
   _itemConverter = itemConverter;
  }
  public override TEnumerable Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
  {
   List<T> items;
   switch (reader.TokenType)
   {
   case JsonTokenType.Null:
   {
    items = null;
    break;
   }
   case JsonTokenType.StartArray:
   {
    items = new List<T>();
    // Each Read moves onto the next element's first token. The item converter consumes that whole
    // element, so the following Read lands on the next element or on EndArray.
    while (reader.Read())
    {
     if (reader.TokenType == JsonTokenType.EndArray)
     {
      break;
     }
     // For reference item types, a null element throws JsonException instead of being stored.
     T item = _itemConverter.Read(ref reader, typeof(T), options) ?? throw new JsonException();
     items.Add(item);
    }
    break;
   }
   default:
   {
    throw ConverterHelper.CreateInvalidTokenTypeJsonException(reader.TokenType, JsonTokenType.StartArray);
   }
   }
   if (items == null)
   {
    return default(TEnumerable);
   }
   if (typeof(T[]).IsAssignableFrom(typeof(TEnumerable)))
   {
    return items.ToArray() as TEnumerable;
   }
   return items as TEnumerable;
  }
  public override void Write(Utf8JsonWriter writer, TEnumerable value, JsonSerializerOptions options)
  {
   writer.WriteStartArray();
   foreach (T item in value)
   {
    _itemConverter.Write(writer, item, options);
   }
   writer.WriteEndArray();
  }
 }
}
