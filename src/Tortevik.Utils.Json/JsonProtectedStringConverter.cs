/*
 * Stores strings in protected form: writing encrypts the value with a T protector and emits the
 * result as a JSON string, and reading decrypts it. A string that TryDecrypt cannot decrypt is
 * returned unchanged, so unprotected values in the JSON are read as they are. One protector, made
 * with T's parameterless constructor, serves every call on this converter.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Tortevik.Utils.Security;
namespace Tortevik.Utils.Json;
public class JsonProtectedStringConverter<T> : JsonConverter<string> where T : IStringProtector, new()
{
 private readonly IStringProtector _stringProtector;
 public JsonProtectedStringConverter()
 {
  _stringProtector = new T();
 }
 public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
 {
  if (reader.TokenType == JsonTokenType.Null)
  {
   return null;
  }
  if (reader.TokenType != JsonTokenType.String)
  {
   throw ConverterHelper.CreateInvalidTokenTypeJsonException(reader.TokenType, JsonTokenType.String);
  }
  string protectedText = reader.GetString();
  if (_stringProtector.TryDecrypt(protectedText, out var plainText))
  {
   protectedText = plainText;
  }
  return protectedText;
 }
 public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
 {
  string protectedText = _stringProtector.Encrypt(value);
  JsonSerializer.Serialize(writer, protectedText, options);
 }
}
