/*
 * Converts enums to and from JSON strings through a pluggable name resolver, and can optionally
 * accept integer values when reading. The generic factory holds one resolver and one integer flag
 * and passes both to each InternalConverter it creates, which handles both values and dictionary
 * property names. The non-generic factory accepts any enum by building the generic factory for the
 * requested type and returning that factory's converter. A resolver comes from a type with a
 * parameterless constructor, from a value-to-names map, or defaults to the EnumExtension lookup.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Tortevik.Utils.Json;
public class JsonEnumConverter<T> : JsonConverterFactory where T : struct, Enum
{
 private class DefaultValueNameResolver : IEnumValueNameResolver<T>
 {
  public T NameToValue(string name) => EnumExtension.GetValue<T>(name);
  public string ValueToName(T value) => EnumExtension.GetName(value);
 }
 /// <summary>
 /// Resolves names through a private copy of a value-to-names map. A value may have several
 /// accepted names, but only the first is written.
 /// </summary>
 public class MapBasedValueNameResolver : IEnumValueNameResolver<T>
 {
  private readonly Dictionary<T, string[]> _map;
  private readonly StringComparison _stringComparison;
  public MapBasedValueNameResolver(IDictionary<T, string[]> map)
   : this(map, StringComparison.InvariantCultureIgnoreCase)
  {
  }
  public MapBasedValueNameResolver(IDictionary<T, string[]> map, StringComparison stringComparison)
  {
   _map = new Dictionary<T, string[]>(map);
   _stringComparison = stringComparison;
  }
  public string ValueToName(T value)
  {
   // A value that is missing from the map, or mapped to an empty name array, throws
   // ArgumentOutOfRangeException, which Write wraps in JsonException.
   if (_map.TryGetValue(value, out var names) && names.Any())
   {
    return names.First();
   }
   throw new ArgumentOutOfRangeException("value", $"Enum \"{typeof(T)}\" does not contain a member with a value of \"{value:d}\".");
  }
  public T NameToValue(string name)
  {
   // The map is searched first with the configured comparison, and a null result falls back to the
   // plain EnumExtension lookup.
   T? value = EnumExtension.GetValue<T>(name, _map, _stringComparison);
   return value ?? EnumExtension.GetValue<T>(name);
  }
 }
 private class InternalConverter : JsonConverter<T>
 {
  private readonly bool _allowIntegerValues;
  private readonly IEnumValueNameResolver<T> _valueNameResolver;
  public InternalConverter(bool allowIntegerValues, IEnumValueNameResolver<T> valueNameResolver)
  {
   _allowIntegerValues = allowIntegerValues;
   _valueNameResolver = valueNameResolver;
  }
  public override bool CanConvert(Type typeToConvert) => true;
  public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
  {
   T value;
   switch (reader.TokenType)
   {
   case JsonTokenType.Number:
   {
    // With integers disallowed, a number token is rejected, and the error names String as the only
    // expected token.
    if (!_allowIntegerValues)
    {
     throw ConverterHelper.CreateInvalidTokenTypeJsonException(reader.TokenType, JsonTokenType.String);
    }
    // GetInt64 runs outside the try, so a number that does not fit a long, such as 1.5, throws its
    // own FormatException. A long that EnumExtension cannot convert is wrapped in JsonException.
    long intValue = reader.GetInt64();
    try
    {
     value = EnumExtension.GetValue<T>(intValue);
    }
    catch (Exception inner)
    {
     throw new JsonException($"Failed to convert numeric value {intValue} to type \"{typeToConvert.FullName}\".", inner);
    }
    break;
   }
   case JsonTokenType.String:
   {
    string str = reader.GetString() ?? string.Empty;
    try
    {
     value = _valueNameResolver.NameToValue(str);
    }
    catch (Exception inner2)
    {
     throw new JsonException($"Failed to convert string \"{str}\" to type \"{typeToConvert.FullName}\".", inner2);
    }
    break;
   }
   default:
   {
    if (_allowIntegerValues)
    {
     throw ConverterHelper.CreateInvalidTokenTypeJsonException(reader.TokenType, JsonTokenType.String, JsonTokenType.Number);
    }
    throw ConverterHelper.CreateInvalidTokenTypeJsonException(reader.TokenType, JsonTokenType.String);
   }
   }
   return value;
  }
  public override T ReadAsPropertyName(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
  {
   string name = reader.GetString() ?? string.Empty;
   T value;
   try
   {
    value = _valueNameResolver.NameToValue(name);
   }
   catch
   {
    // A name the resolver rejects is retried as a number only when integers are allowed and the
    // name parses as a long, so a property named "2" can resolve by value. Otherwise the
    // resolver's original exception is rethrown unwrapped.
    if (_allowIntegerValues && long.TryParse(name, out var _) && EnumExtension.TryGetValue<T>(name, out var parsedValue))
    {
     value = parsedValue.Value;
    }
    else
    {
     throw;
    }
   }
   return value;
  }
  public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
  {
   string name;
   // Resolver failures are wrapped in JsonException, and the name is then written as a JSON string
   // through the serializer with the current options.
   try
   {
    name = _valueNameResolver.ValueToName(value);
   }
   catch (Exception inner)
   {
    throw new JsonException($"Failed to convert value \"{value}\" of the type \"{typeof(T).FullName}\" to string.", inner);
   }
   JsonSerializer.Serialize(writer, name, options);
  }
  public override void WriteAsPropertyName(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
  {
   // Unlike Write, this lets a resolver failure propagate unwrapped.
   string name = _valueNameResolver.ValueToName(value);
   writer.WritePropertyName(name);
  }
 }
 private readonly bool _allowIntegerValues;
 private readonly IEnumValueNameResolver<T> _valueNameResolver;
 public JsonEnumConverter()
  : this(allowIntegerValues: true)
 {
 }
 public JsonEnumConverter(bool allowIntegerValues)
  : this(allowIntegerValues, (Type)null)
 {
 }
 public JsonEnumConverter(bool allowIntegerValues, Type valueNameResolverType)
 {
  _allowIntegerValues = allowIntegerValues;
  // A null resolver type falls back to DefaultValueNameResolver. A type that does not implement
  // IEnumValueNameResolver<T> makes the cast yield null, which raises ArgumentException.
  valueNameResolverType ??= typeof(DefaultValueNameResolver);
  _valueNameResolver = Activator.CreateInstance(valueNameResolverType) as IEnumValueNameResolver<T> ?? throw new ArgumentException($"The \"{valueNameResolverType}\" must implements the \"{typeof(IEnumValueNameResolver<T>)}\" interface.", "valueNameResolverType");
 }
 public JsonEnumConverter(bool allowIntegerValues, IDictionary<T, string[]> map, StringComparison stringComparison = StringComparison.InvariantCultureIgnoreCase)
 {
  _allowIntegerValues = allowIntegerValues;
  _valueNameResolver = new MapBasedValueNameResolver(map, stringComparison);
 }
 public override bool CanConvert(Type typeToConvert) => typeToConvert == typeof(T);
 /// <summary>
 /// Every converter created here shares the same resolver instance.
 /// </summary>
 public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) => new InternalConverter(_allowIntegerValues, _valueNameResolver);
}
public class JsonEnumConverter : JsonConverterFactory
{
 private readonly bool _allowIntegerValues;
 private readonly Type _valueNameResolverType;
 public JsonEnumConverter()
  : this(allowIntegerValues: true, (Type)null)
 {
 }
 public JsonEnumConverter(bool allowIntegerValues, Type valueNameResolverType)
 {
  _allowIntegerValues = allowIntegerValues;
  _valueNameResolverType = valueNameResolverType;
 }
 public override bool CanConvert(Type typeToConvert) => typeToConvert.IsEnum;
 public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
 {
  Type converterType = typeof(JsonEnumConverter<>).MakeGenericType(typeToConvert);
  // Without a resolver type the (bool) constructor is used, which also selects
  // DefaultValueNameResolver. The generic factory is then asked directly for its converter, so
  // callers receive an InternalConverter rather than another factory.
  object converter = ((_valueNameResolverType == null) ? Activator.CreateInstance(converterType, _allowIntegerValues) : Activator.CreateInstance(converterType, _allowIntegerValues, _valueNameResolverType));
  return (converter as JsonConverterFactory)?.CreateConverter(typeToConvert, options);
 }
}
