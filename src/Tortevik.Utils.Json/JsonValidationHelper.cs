/*
 * Builds JSON validation errors as lazy sequences of JsonValidationResult, each tagged with a
 * dotted path combined from segments. Each Validate method yields nothing when the value passes
 * and one result when it fails, so callers can chain checks with Concat. Messages are formatted
 * from the JsonStrings resources. ThrowIfInvalid starts a model's validation at "$" and joins its
 * results into one JsonException.
 */
using System.Net.Mail;
using System.Numerics;
using System.Text;
using System.Text.Json;

namespace Tortevik.Utils.Json;

public static class JsonValidationHelper
{
	public const string RootJsonPath = "$";

	private const char JsonPathSeparatorChar = '.';

	/// <summary>
	/// Segments are trimmed of dots at both ends, joined with dots, and any leading dot is removed.
	/// So ("$", ".Items.", "Name") gives "$.Items.Name" and ("", "Name") gives "Name". An empty
	/// array throws ArgumentException.
	/// </summary>
	public static string CombineJsonPath(params string[] paths)
	{
		if (!paths.Any()) throw new ArgumentException(JsonStrings.InvalidJsonPaths, nameof(paths));
		return string.Join(JsonPathSeparatorChar, paths.Select(p => p.Trim(JsonPathSeparatorChar))).TrimStart(JsonPathSeparatorChar);
	}

	/// <summary>
	/// Streams the sequences in argument order without buffering, so no check runs until the result
	/// is enumerated.
	/// </summary>
	public static IEnumerable<JsonValidationResult> Concat(params IEnumerable<JsonValidationResult>[] results)
	{
		foreach (var validationResults in results)
		{
			foreach (var validationResult in validationResults)
			{
				yield return validationResult;
			}
		}
	}

	public static IEnumerable<JsonValidationResult> ValidateEnumValue<T>(T value, T[] invalidValues, params string[] paths)
		where T : struct, Enum
	{
		// A value fails when it is not a defined member or appears in invalidValues. Under
		// Enum.IsDefined, combined flag values also fail. The message lists every defined member
		// not in invalidValues, using GetName.
		if (!Enum.IsDefined(value) || invalidValues.Contains(value))
		{
			var validValueNames = string.Join(", ", Enum.GetValues<T>().Where(p => !invalidValues.Contains(p)).Select(p => p.GetName()));
			var validValues = string.Format(JsonStrings.ValidValues1, validValueNames);
			yield return InvalidValueD(value.GetName(), validValues, paths);
		}
	}

	public static IEnumerable<JsonValidationResult> ValidateEnumValue<T>(T value, T invalidValue, params string[] paths)
		where T : struct, Enum => ValidateEnumValue(value, [invalidValue], paths);

	public static IEnumerable<JsonValidationResult> ValidateEnumValue<T>(T value, params string[] paths)
		where T : struct, Enum => ValidateEnumValue(value, Array.Empty<T>(), paths);

	public static IEnumerable<JsonValidationResult> ValidateRange<T>(T value, T minValue, T maxValue, params string[] paths)
		where T : INumber<T>
	{
		if (!value.IsBetween(minValue, maxValue))
		{
			var validRange = string.Format(JsonStrings.ValidRange2, minValue, maxValue);
			yield return InvalidValueD(value, validRange, paths);
		}
	}

	public static IEnumerable<JsonValidationResult> ValidateMinValue<T>(T value, T minValue, bool strict, params string[] paths)
		 where T : INumber<T>
	{
		// With strict, the bound itself is also rejected. For minValue 0, a value of 0 fails when
		// strict and passes otherwise, and the message names whichever rule applied.
		if (value < minValue || (strict && value == minValue))
		{
			string validMinValue;
			if (strict)
			{
				validMinValue = string.Format(JsonStrings.ValidMinGValue1, minValue);
			}
			else
			{
				validMinValue = string.Format(JsonStrings.ValidMinGEValue1, minValue);
			}
			yield return InvalidValueD(value, validMinValue, paths);
		}
	}

	public static IEnumerable<JsonValidationResult> ValidateMaxValue<T>(T value, T maxValue, bool strict, params string[] paths)
		where T : INumber<T>
	{
		// This mirrors ValidateMinValue: for maxValue 10, a value of 10 fails only when strict is
		// set.
		if (value > maxValue || (strict && value == maxValue))
		{
			string validMaxValue;
			if (strict)
			{
				validMaxValue = string.Format(JsonStrings.ValidMaxGValue1, maxValue);
			}
			else
			{
				validMaxValue = string.Format(JsonStrings.ValidMaxGEValue1, maxValue);
			}
			yield return InvalidValueD(value, validMaxValue, paths);
		}
	}

	public static IEnumerable<JsonValidationResult> ValidateRegexPattern(string value, params string[] paths)
	{
		if (!value.IsValidRegexPattern())
		{
			yield return InvalidValueD(value, JsonStrings.RegexExpected, paths);
		}
	}

	public static IEnumerable<JsonValidationResult> ValidateEmailAddress(string value, params string[] paths)
	{
		if (!MailAddress.TryCreate(value, out var _))
		{
			yield return InvalidValueD(value, JsonStrings.MailAddressExpected, paths);
		}
	}

	public static IEnumerable<JsonValidationResult> ValidateHexString(string value, params string[] paths)
	{
		if (!value.IsHexEncoded())
		{
			yield return InvalidValueD(value, JsonStrings.HexStringExpected, paths);
		}
	}

	public static IEnumerable<JsonValidationResult> ValidateEncodingName(string value, params string[] paths)
	{
		bool isValidEncoding;
		// Encoding.GetEncoding throws for an unknown name, and any exception counts as invalid.
		// The message then lists the names from Encoding.GetEncodings.
		try
		{
			Encoding.GetEncoding(value);
			isValidEncoding = true;
		}
		catch
		{
			isValidEncoding = false;
		}
		if (!isValidEncoding)
		{
			var validValueNames = string.Join(", ", Encoding.GetEncodings().Select(p => p.Name));
			var validValues = string.Format(JsonStrings.ValidValues1, validValueNames);
			yield return InvalidValueD(value, validValues, paths);
		}
	}

	public static IEnumerable<JsonValidationResult> ValidateStringLength(string value, int minLength, long maxLength, params string[] paths)
	{
		// Length counts UTF-16 code units, and both bounds are inclusive: with minLength 1 and
		// maxLength 5, lengths 1 to 5 pass. The message carries only the bounds, not the value.
		if (value.Length < minLength || value.Length > maxLength)
		{
			var errorMessage = string.Format(JsonStrings.InvalidStringLength2, minLength, maxLength);
			yield return new(errorMessage, paths);
		}
	}

	public static JsonValidationResult RequiredValueNotSpecified(params string[] paths) => new(JsonStrings.RequiredValueNotSpecified, paths);

	public static JsonValidationResult InvalidValue(object? value, params string[] paths)
	{
		// Strings get their own message template; null and every other value use the general one.
		if (value is string)
		{
			return new(string.Format(JsonStrings.InvalidStringValueError1, value), paths);
		}
		else
		{
			return new(string.Format(JsonStrings.InvalidValueError1, value), paths);
		}
	}

	public static JsonValidationResult InvalidValueD(object? value, string description, params string[] paths)
	{
		if (value is string)
		{
			return new(string.Format(JsonStrings.InvalidStringValueError2, value, description), paths);
		}
		else
		{
			return new(string.Format(JsonStrings.InvalidValueError2, value, description), paths);
		}
	}

	public static JsonValidationResult UnsupportedValue(object? value, params string[] paths)
	{
		return new(string.Format(JsonStrings.UnsupportedValueError1, value), paths);
	}

	public static JsonValidationResult UnsupportedValueD(object? value, string description, params string[] paths)
	{
		return new(string.Format(JsonStrings.UnsupportedValueError2, value, description), paths);
	}

	public static IEnumerable<JsonValidationResult> ValidateUrl(string value, params string[] paths)
	{
		// Only absolute http or https URIs pass, so relative strings and schemes such as ftp fail.
		// The scheme is read only after TryCreate succeeds, because || short-circuits.
		if (!Uri.TryCreate(value, UriKind.Absolute, out var uri) ||
			(uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
		{
			yield return new(string.Format(JsonStrings.InvalidUriError1, value), paths);
		}
	}

	public static void ThrowIfInvalid(this IValidatableJson model)
	{
		// The builder is created on the first result, so a model with no results allocates nothing
		// and returns normally. A line break goes before every result except the first.
		StringBuilder? stringBuilder = null;
		string? path = null;
		foreach (var result in model.Validate(RootJsonPath))
		{
			if (stringBuilder is null)
			{
				stringBuilder = new StringBuilder();
			}
			else
			{
				stringBuilder.AppendLine();
			}
			stringBuilder.AppendFormat("{0}: {1}", result.Path, result.ErrorMessage);
			// The exception reports only the first result's path.
			path ??= result.Path;
		}
		if (stringBuilder is not null)
		{
			throw new JsonException(stringBuilder.ToString(), path, null, null);
		}
	}
}
