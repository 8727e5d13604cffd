/*
 * Attribute that applies a chosen item converter to a collection member: it works out the element
 * type from the declared type and builds a JsonArrayConverter for it.
 */
using System.Text.Json.Serialization;
namespace Tortevik.Utils.Json;
public class JsonArrayItemConverterAttribute : JsonConverterAttribute
{
 private readonly Type _itemConverterType;
 public JsonArrayItemConverterAttribute(Type itemConverterType)
 {
  if (!typeof(JsonConverter).IsAssignableFrom(itemConverterType))
  {
   throw ConverterHelper.CreateInvalidConverterTypeArgumentException(typeof(JsonConverter), "itemConverterType");
  }
  _itemConverterType = itemConverterType;
 }
 public override JsonConverter CreateConverter(Type typeToConvert)
 {
  // The item type comes from the array element type or from the sole generic argument, so
  // List<int> gives JsonArrayConverter<int>. Generic types with several arguments, and non-generic
  // non-array types, get null.
  Type itemType = null;
  if (typeToConvert.IsArray)
  {
   itemType = typeToConvert.GetElementType();
  }
  else if (typeToConvert.IsGenericType)
  {
   Type[] genericArgumentTypes = typeToConvert.GetGenericArguments();
   if (genericArgumentTypes.Length == 1)
   {
    itemType = genericArgumentTypes[0];
   }
  }
  if (itemType != null)
  {
   Type converterType = typeof(JsonArrayConverter<>).MakeGenericType(itemType);
   return Activator.CreateInstance(converterType, _itemConverterType) as JsonConverter;
  }
  return null;
 }
}
