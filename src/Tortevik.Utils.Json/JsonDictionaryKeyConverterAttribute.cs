/*
 * Attribute that applies a chosen key converter to a dictionary member by building a
 * JsonDictionaryConverter from the declared type's generic arguments.
 */
using System.Text.Json.Serialization;
namespace Tortevik.Utils.Json;
public class JsonDictionaryKeyConverterAttribute : JsonConverterAttribute
{
 private readonly Type _keyConverterType;
 public JsonDictionaryKeyConverterAttribute(Type keyConverterType)
 {
  if (!typeof(JsonConverter).IsAssignableFrom(keyConverterType))
  {
   throw ConverterHelper.CreateInvalidConverterTypeArgumentException(typeof(JsonConverter), "keyConverterType");
  }
  _keyConverterType = keyConverterType;
 }
 public override JsonConverter CreateConverter(Type typeToConvert)
 {
  // Only generic types with exactly two type arguments qualify, taken as key then value. For
  // example, Dictionary<DayOfWeek, int> gives JsonDictionaryConverter<DayOfWeek, int>, and
  // anything else returns null.
  if (typeToConvert.IsGenericType)
  {
   Type[] genericArgumentTypes = typeToConvert.GetGenericArguments();
   if (genericArgumentTypes.Length == 2)
   {
    Type converterType = typeof(JsonDictionaryConverter<,>).MakeGenericType(genericArgumentTypes);
    return Activator.CreateInstance(converterType, _keyConverterType) as JsonConverter;
   }
  }
  return null;
 }
}
