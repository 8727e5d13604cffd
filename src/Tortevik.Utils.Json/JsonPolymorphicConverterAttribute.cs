/*
 * Attribute that attaches JsonPolymorphicConverter<T> to a class or interface and passes it the
 * discriminator property name and the IgnoreCase setting.
 */
using System.Text.Json.Serialization;
namespace Tortevik.Utils.Json;
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
public sealed class JsonPolymorphicConverterAttribute : JsonConverterAttribute
{
 public JsonPolymorphicConverterAttribute(string typeDiscriminatorPropertyName = null)
 {
  TypeDiscriminatorPropertyName = typeDiscriminatorPropertyName;
 }
 public string TypeDiscriminatorPropertyName { get; set; }
 public bool IgnoreCase { get; set; }
 public override JsonConverter CreateConverter(Type typeToConvert)
 {
  Type converterType = typeof(JsonPolymorphicConverter<>).MakeGenericType(typeToConvert);
  // When the inherited ConverterType is set, it must be assignable from
  // JsonPolymorphicConverter<T> for the annotated type. It is then created with its parameterless
  // constructor, so TypeDiscriminatorPropertyName and IgnoreCase are not passed to it.
  if (ConverterType != null)
  {
   if (!ConverterType.IsAssignableFrom(converterType))
   {
    throw ConverterHelper.CreateInvalidConverterTypeArgumentException(converterType, "ConverterType");
   }
   return Activator.CreateInstance(ConverterType) as JsonConverter;
  }
  return Activator.CreateInstance(converterType, TypeDiscriminatorPropertyName, IgnoreCase) as JsonConverter;
 }
}
