/*
 * Attribute that creates a converter by passing the given arguments to a matching constructor. For
 * example, JsonConverterWithParams(typeof(JsonEnumConverter<DayOfWeek>), false) calls the (bool)
 * constructor, and the target type is not consulted.
 */
using System.Text.Json.Serialization;
namespace Tortevik.Utils.Json;
public class JsonConverterWithParamsAttribute : JsonConverterAttribute
{
 private Type _converterType;
 private readonly object[] _converterParams;
 public JsonConverterWithParamsAttribute(Type converterType, params object[] converterParams)
 {
  if (!typeof(JsonConverter).IsAssignableFrom(converterType))
  {
   throw ConverterHelper.CreateInvalidConverterTypeArgumentException(typeof(JsonConverter), "converterType");
  }
  _converterType = converterType;
  _converterParams = converterParams;
 }
 public override JsonConverter CreateConverter(Type typeToConvert) => Activator.CreateInstance(_converterType, _converterParams) as JsonConverter;
}
