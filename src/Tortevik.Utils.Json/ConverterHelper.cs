using System.Text.Json;

namespace Tortevik.Utils.Json;

internal static class ConverterHelper
{
	public static JsonException CreateInvalidTokenTypeJsonException(JsonTokenType actual, params JsonTokenType[] expected) =>
		new(string.Format(JsonStrings.InvalidTokenType2, actual, string.Join(", ", expected)));

	public static ArgumentException CreateInvalidConverterTypeArgumentException(Type type, string paramName) =>
		new(string.Format(JsonStrings.InvalidConverterType1, type), paramName);

	/// <summary>
	/// Reads ahead, on a copy of the reader that stands on an object start, the string value of a property of that object.
	/// </summary>
	public static string? GetPropertyValue(ref Utf8JsonReader reader, string propertyName)
	{
		// Utf8JsonReader is a struct, so this copy moves on its own and the caller's reader stays
		// on the object start.
		var copy = reader;
		int depth = copy.CurrentDepth;
		// Stops once the reader leaves the object, so only this object's properties are searched.
		while (copy.Read() && copy.CurrentDepth > depth)
		{
			if (copy.TokenType == JsonTokenType.PropertyName && copy.CurrentDepth == depth + 1 && copy.ValueTextEquals(propertyName))
			{
				copy.Read();
				// A property whose value is not a string yields null rather than throwing.
				return copy.TokenType == JsonTokenType.String ? copy.GetString() : null;
			}
			if (copy.TokenType is JsonTokenType.StartObject or JsonTokenType.StartArray)
			{
				copy.Skip();
			}
		}
		return null;
	}
}
