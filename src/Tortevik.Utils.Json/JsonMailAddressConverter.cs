/*
 * Converts MailAddress to and from JSON strings. Null reads as null, a string is parsed by the
 * MailAddress constructor with parse failures wrapped in JsonException, and writing emits the
 * address's ToString text.
 */
using System.Net.Mail;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Tortevik.Utils.Json;
public class JsonMailAddressConverter : JsonConverter<MailAddress>
{
 public override MailAddress Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
 {
  switch (reader.TokenType)
  {
  case JsonTokenType.Null:
  {
   return null;
  }
  case JsonTokenType.String:
  {
   string str = reader.GetString() ?? string.Empty;
   try
   {
    return new MailAddress(str);
   }
   catch (Exception inner)
   {
    throw new JsonException(string.Format(JsonStrings.InvalidMailAddressString1, str), inner);
   }
  }
  default:
  {
   throw ConverterHelper.CreateInvalidTokenTypeJsonException(reader.TokenType, JsonTokenType.String);
  }
  }
 }
 public override void Write(Utf8JsonWriter writer, MailAddress value, JsonSerializerOptions options) => JsonSerializer.Serialize(writer, value.ToString(), options);
}
