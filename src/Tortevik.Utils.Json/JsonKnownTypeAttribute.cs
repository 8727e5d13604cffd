/*
 * Attribute that names one derived type and the discriminator strings identifying it. Several may
 * be placed on a class or interface, and because it is not inherited, JsonPolymorphicConverter
 * sees only those on T itself.
 */
using System.Text.Json.Serialization;
namespace Tortevik.Utils.Json;
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = false)]
public sealed class JsonKnownTypeAttribute : JsonAttribute
{
 public Type DerivedType { get; }
 public string[] TypeDiscriminators { get; }
 public JsonKnownTypeAttribute(Type derivedType, IEnumerable<string> typeDiscriminators)
 {
  DerivedType = derivedType;
  TypeDiscriminators = typeDiscriminators.ToArrayIfNotArray();
 }
 public JsonKnownTypeAttribute(Type derivedType, params string[] typeDiscriminators)
  : this(derivedType, typeDiscriminators.Enumerate())
 {
 }
}
