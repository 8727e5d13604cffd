using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Tortevik.Utils;

/// <summary>
/// <see cref="String"/> class extensions.
/// </summary>
public static partial class StringExtension
{
    private static ReadOnlySpan<char> GetNextWord(ReadOnlySpan<char> value, scoped ref int pos)
    {
        int? startPos = null;

        for (var cpos = pos; cpos < value.Length; cpos++)
        {
            var character = value[cpos];
            if (!startPos.HasValue)
            {
                if (char.IsLetterOrDigit(character))
                    startPos = cpos;

                continue;
            }

            if (!char.IsLetterOrDigit(character) || char.IsUpper(character))
            {
                pos = cpos;
                var spos = startPos!.Value;
                return value.Slice(spos, cpos - spos);
            }
        }

        pos = value.Length;
        return startPos.HasValue
            ? value.Slice(startPos.Value, value.Length - startPos!.Value)
            : value.Slice(0, 0);
    }

    /// <summary>
    /// Converts a String into a CamelCase.
    /// <example>new String("test_why:bla-die").ToCamelCase() => "testWhyBlaDie"</example>
    /// </summary>
    /// <param name="value">String value on what is extended to apply CamelCase.</param>
    /// <returns>Text in a CamelCase formatted String.</returns>
    public static string ToCamelCase(this string value) => CamelCase(value.AsSpan());
    public static string CamelCase(ReadOnlySpan<char> value)
    {
        var sb = new StringBuilder();
        int pos = 0;

        // '_','-',' ',':'
        bool isFirstWordProcessed = true;
        ReadOnlySpan<char> word;
        do
        {
            word = GetNextWord(value, ref pos);
            for (var i = 0; i < word.Length; i++)
            {
                var symbol = (i == 0 && !isFirstWordProcessed)
                    ? char.ToUpperInvariant(word[i])
                    : char.ToLowerInvariant(word[i]);

                sb.Append(symbol);
            }

            isFirstWordProcessed = false;
        } while (word.Length != 0);

        return sb.ToString();
    }

    /// <summary>
    /// Converts a String into a PascalCase.
    /// <example>new String("test_why:bla-die").ToPascalCase() => "TestWhyBlaDie"</example>
    /// </summary>
    /// <param name="value">String value on what is extended to apply PascalCase.</param>
    /// <returns>Text in a PascalCase formatted String.</returns>
    public static string ToPascalCase(this string value) => PascalCase(value.AsSpan());
    public static string PascalCase(ReadOnlySpan<char> value)
    {
        var sb = new StringBuilder();
        int pos = 0;

        // '_','-',' ',':'
        ReadOnlySpan<char> word;
        do
        {
            word = GetNextWord(value, ref pos);
            for (var i = 0; i < word.Length; i++)
            {
                var symbol = i == 0
                    ? char.ToUpperInvariant(word[i])
                    : char.ToLowerInvariant(word[i]);

                sb.Append(symbol);
            }
        } while (word.Length != 0);

        return sb.ToString();
    }

    /// <summary>
    /// Converts a String into a KebabCase where letters remain lowercase letters.
    /// <example>new String("Test_Why:blaDie").ToKebabCaseLower() => "test-why-bla-die"</example>
    /// </summary>
    /// <param name="value">String value on what is extended to apply LowerKebabCase.</param>
    /// <returns>Text in a KebabCase formatted String.</returns>
    public static string ToKebabCaseLower(this string value) => KebabCase(value.AsSpan());

    /// <summary>
    /// Converts a String into a KebabCase where letters become uppercase letters.
    /// <example>new String("Test_Why:blaDie").ToKebabCaseUppr() => "TEST-WHY-BLA-DIE"</example>
    /// </summary>
    /// <param name="value">String value on what is extended to apply UpperKebabCase.</param>
    /// <returns>Text in a KebabCase formatted String.</returns>
    public static string ToKebabCaseUppr(this string value) => KebabCase(value.AsSpan(), false);

    /// <code>
    /// // examples ('-' delimiter):
    /// 
    /// value.KebabCase() // 'text-with-different-dlms'
    /// value.KebabCase(false) // 'TEXT-WITH-DIFFERENT-DLMS'
    /// </code>
    /// <summary>
    /// Converts a String into a KebabCase, formatted as a delimited string. Default is lowercase letters, can be changed via parameter.
    /// <example>new String("Test_Why:blaDie").KebabCase() => "test-why-bla-die"</example>
    /// <example>new String("Test_Why:blaDie").KebabCase(false) => "TEST-WHY-BLA-DIE"</example>
    /// </summary>
    /// <param name="value">String value on what is extended to apply KebabCase.</param> 
    /// <param name="lowerCase">Assign true for all words in value become lowercase, otherwise false for uppercase. Default is lowercase.</param>
    /// <returns>Text in a KebabCase formatted String.</returns>
    public static string KebabCase(ReadOnlySpan<char> value, bool lowerCase = true)
    {
        var sb = new StringBuilder();
        int pos = 0;

        // '_','-',' ',':'
        var isFirstWord = true;
        ReadOnlySpan<char> word;
        while ((word = GetNextWord(value, ref pos)).Length != 0)
        {
            if (!isFirstWord) sb.Append('-');
            for (var i = 0; i < word.Length; i++)
            {
                var symbol = lowerCase
                    ? char.ToLowerInvariant(word[i])
                    : char.ToUpperInvariant(word[i]);

                sb.Append(symbol);
            }

            isFirstWord = false;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Converts a String into a SnakeCase where letters remain lowercase letters.
    /// <example>new String("Test_Why:blaDie").ToSnakeCaseLower() => "test_why_bla_die"</example>
    /// </summary>
    /// <param name="value">String value on what is extended to apply LowerSnakeCase.</param>
    /// <returns>Text in a SnakeCase formatted String.</returns>
    public static string ToSnakeCaseLower(this string value) => SnakeCase(value.AsSpan());

    /// <summary>
    /// Converts a String into a SnakeCase where letters become uppercase letters.
    /// <example>new String("Test_Why:blaDie").ToSnakeCaseUppr() => "TEST_WHY_BLA_DIE"</example>
    /// </summary>
    /// <param name="value">String value on what is extended to apply UpperSnakeCase.</param>
    /// <returns>Text in a SnakeCase formatted String.</returns>
    public static string ToSnakeCaseUppr(this string value) => SnakeCase(value.AsSpan(), false);

    /// <code>
    /// // examples ('_' delimiter):
    /// 
    /// value.SnakeCase() // 'text_with_different_dlms'
    /// value.SnakeCase(false) // 'TEXT_WITH_DIFFERENT_DLMS'
    /// </code>
    /// <summary>
    /// Converts a String into a SnakeCase, formatted as a delimited string. Default is lowercase letters, can be changed via parameter.
    /// <example>new String("Test_Why:blaDie").SnakeCase() => "test_why_bla_die"</example>
    /// <example>new String("Test_Why:blaDie").SnakeCase(false) => "TEST_WHY_BLA_DIE"</example>
    /// </summary>
    /// <param name="value">String value on what is extended to apply SnakeCase.</param> 
    /// <param name="lowerCase">Assign true for all words in value become lowercase, otherwise false for uppercase.</param>
    /// <returns>Text in a SnakeCase formatted String.</returns>
    public static string SnakeCase(ReadOnlySpan<char> value, bool lowerCase = true)
    {
        var sb = new StringBuilder();
        int pos = 0;

        // '_','-',' ',':'
        var isFirstWord = true;
        ReadOnlySpan<char> word;
        while ((word = GetNextWord(value, ref pos)).Length != 0)
        {
            if (!isFirstWord) sb.Append('_');
            for (var i = 0; i < word.Length; i++)
            {
                var symbol = lowerCase
                    ? char.ToLowerInvariant(word[i])
                    : char.ToUpperInvariant(word[i]);

                sb.Append(symbol);
            }

            isFirstWord = false;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns <see langword="null"/> is string is <see langword="null"/> or empty, <br />
    /// otherwise returns the string.
    /// </summary>
    /// <param name="value">String value on what is extended to check if is not <see langword="null"/> or empty.</param>
    /// <returns><see langword="null"/> or non-empty string otherwise</returns>
    public static string? NullIfNullOrEmpty(this string? value) => string.IsNullOrEmpty(value) ? null : value;

    /// <summary>
    /// Returns <see langword="null"/> is string is <see langword="null"/> or whitespace, <br />
    /// otherwise returns the string.
    /// </summary>
    /// <param name="value">String value on what is extended to check if is not <see langword="null"/> or whitespace.</param>
    /// <returns><see langword="null"/> or non-whitespace string otherwise</returns>
    public static string? NullIfNullOrWhiteSpace(this string? value) => string.IsNullOrWhiteSpace(value) ? null : value;

    /// <summary>
    /// Returns the first string that is not <see langword="null"/> or empty from the string collection.
    /// </summary>
    /// <param name="value">String value on what is extended to check if is not <see langword="null"/> or empty.</param>
    /// <param name="strings">String collection to check against.</param>
    /// <returns>Non-null or empty string otherwise</returns>
    public static string? NotNullOrEmpty(this string? value, params string?[] strings)
        => string.IsNullOrEmpty(value)
            ? strings?.Where(p => !string.IsNullOrEmpty(p)).FirstOrDefault()
            : value;

    /// <summary>
    /// Returns the first string that is not <see langword="null"/> or empty from the provided parameters.
    /// </summary>
    /// <param name="value1">String value on what is extended to check if is not <see langword="null"/> or empty.</param>
    /// <param name="value2">String to be returned when neither empty nor <see langword="null"/>.</param>
    /// <returns>Non-null or empty string otherwise</returns>
    [return: NotNullIfNotNull(nameof(value2))]
    public static string? NotNullOrEmpty(this string? value1, string? value2)
        => string.IsNullOrEmpty(value1) ? value2 : value1;

    /// <summary>
    /// Returns the first string that is not <see langword="null"/> or empty from the provided parameters.
    /// </summary>
    /// <param name="value1">String value on what is extended to check if is not <see langword="null"/> or empty.</param>
    /// <param name="value2">String function called when neither empty nor <see langword="null"/>.</param>
    /// <returns>Non-null or empty string otherwise</returns>
    public static string? NotNullOrEmpty(this string? value1, Func<string?> value2)
        => string.IsNullOrEmpty(value1) ? value2() : value1;

    /// <summary>
    /// Returns the first string that is not <see langword="null"/> or empty from the provided parameters.
    /// </summary>
    /// <param name="value1">String value on what is extended to check if is not <see langword="null"/> or empty.</param>
    /// <param name="value2">String function called when neither empty nor <see langword="null"/>.</param>
    /// <returns>Non-null or empty string otherwise</returns>
    public static async Task<string?> NotNullOrEmptyAsync(this string? value1, Func<Task<string?>> value2)
        => string.IsNullOrEmpty(value1) ? await value2().ConfigureAwait(false) : value1;

    /// <summary>
    /// Returns the first string that is not <see langword="null"/> or white-space from the provided strings.
    /// </summary>
    /// <param name="value">String value on what is extended to check if is not <see langword="null"/> or white space.</param>
    /// <param name="strings">String collection to check against.</param>
    /// <returns>Non-white space string otherwise</returns>
    public static string? NotNullOrWhiteSpace(this string? value, params string?[] strings)
        => string.IsNullOrWhiteSpace(value)
            ? strings?.Where(p => !string.IsNullOrWhiteSpace(p)).FirstOrDefault()
            : value;

    /// <summary>
    /// Returns the first string that is not <see langword="null"/> or white-space from the provided strings.
    /// </summary>
    /// <param name="value1">String value on what is extended to check if is not <see langword="null"/> or white space.</param>
    /// <param name="value2">String to be returned as default when value1 was <see langword="null"/> or white space.</param>
    /// <returns>Non-white space string otherwise</returns>
    [return: NotNullIfNotNull(nameof(value2))]
    public static string? NotNullOrWhiteSpace(this string? value1, string? value2)
        => string.IsNullOrWhiteSpace(value1) ? value2 : value1;

    /// <summary>
    /// Returns the first string that is not <see langword="null"/> or white-space from the provided strings.
    /// </summary>
    /// <param name="value1">String value on what is extended to check if is not <see langword="null"/> or white space.</param>
    /// <param name="value2">String function to be called when neither is <see langword="null"/> or white space.</param>
    /// <returns>Non-white space string otherwise</returns>
    public static string? NotNullOrWhiteSpace(this string? value1, Func<string?> value2)
        => string.IsNullOrWhiteSpace(value1) ? value2() : value1;

    /// <summary>
    /// Returns the first string that is not <see langword="null"/> or white-space from the provided strings.
    /// </summary>
    /// <param name="value1">String value on what is extended to check if is not <see langword="null"/> or white space.</param>
    /// <param name="value2">String function to be called when neither is <see langword="null"/> or white space.</param>
    /// <returns>Non-white space string otherwise</returns>
    public static async Task<string?> NotNullOrWhiteSpaceAsync(this string? value1, Func<Task<string?>> value2)
        => string.IsNullOrWhiteSpace(value1) ? await value2().ConfigureAwait(false) : value1;

    /// <summary>
    /// Takes string and trims it's content from the left by provided value.
    /// </summary>
    /// <param name="value">String value on what is extended to perform the trimming action.</param>
    /// <param name="maxLength">Maximum number of string characters to keep.</param>
    /// <returns><see langword="null"/> or trimmed string based on content and provided value.</returns>
    [return: NotNullIfNotNull(nameof(value))]
    public static string? Left(this string? value, int maxLength)
    {
        if (maxLength < 0)
            throw new ArgumentException("Value cannot be negative.", nameof(maxLength));

        var res = value is not null && value.Length > maxLength
            ? value[0..maxLength]
            : value;

        return res;
    }

    /// <summary>
    /// Takes string and trims it's content from the right by provided value.
    /// </summary>
    /// <param name="value">String value on what is extended to perform the trimming action.</param>
    /// <param name="maxLength">Maximum number of string characters to keep.</param>
    /// <returns><see langword="null"/> or trimmed string based on content and provided value.</returns>
    [return: NotNullIfNotNull(nameof(value))]
    public static string? Right(this string? value, int maxLength)
    {
        if (maxLength < 0)
            throw new ArgumentException("Value cannot be negative.", nameof(maxLength));

        var res = value is not null && value.Length > maxLength
            ? value[^maxLength..]
            : value;

        return res;
    }

    /// <summary>
    /// Splits the content into a string collection of chunks. <br />
    /// If string content is empty or null, results with an empty collection.
    /// </summary>
    /// <param name="value">String value to be split.</param>
    /// <param name="chunkLength">Indicates the length of each chunk.</param>
    /// <param name="fromEnd">Indicates whether the spliting starts from the start or end of the string. Starts from the start by default.</param>
    /// <returns>Chunk text string collection.</returns>
    public static IEnumerable<string> SplitToChunks(this string? value, int chunkLength, bool fromEnd = false)
    {
        if (chunkLength <= 0)
            throw new ArgumentException("Chunk length must be greater than 0.", nameof(chunkLength));

        if (string.IsNullOrEmpty(value))
            yield break;

        var valueLenth = value.Length;
        if (fromEnd)
        {
            for (var i = valueLenth; i > 0; i -= chunkLength)
                yield return value.Substring(Math.Max(0, i - chunkLength), Math.Min(chunkLength, i));
        }
        else
        {
            for (var i = 0; i < valueLenth; i += chunkLength)
                yield return value.Substring(i, Math.Min(chunkLength, valueLenth - i));
        }
    }

    /// <summary>
    /// Splits the string by new line characters.
    /// </summary>
    /// <param name="value">String value to be split.</param>
    /// <returns>String collection from the split string.</returns>
    public static IEnumerable<string> SplitToLines(this string? value) => value?
        .Split("\r\n")
        .SelectMany(p => p.Split('\n', '\r'))
        ?? Enumerable.Empty<string>();

    [GeneratedRegex(@"^([0-9A-F]{2})+$", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex GetHexStringRegex();

    /// <summary>
    /// Determines whether the text is HEX encoded, by evaluating the given value for RegEx match.
    /// </summary>
    /// <param name="value">Text value to check.</param>
    /// <returns><see langword="true"/> for HEX encoded string, <see langword="false"/> otherwise.</returns>
    public static bool IsHexEncoded(this string value)
        => GetHexStringRegex().IsMatch(value);

    /// <summary>
    /// Converts string HEX representation to a binary byte[] value.
    /// </summary>
    /// <param name="hexString">HEX encoded string.</param>
    /// <returns>Binary data representation of HEX encoded string.</returns>
    /// <exception cref="ArgumentException">Thrown if expected HEX encoded string is provided.</exception>
    public static byte[] ConvertHexStringToByteArray(this string hexString)
    {
        if (hexString.Length % 2 != 0)
            throw new ArgumentException("The binary key cannot have an odd number of digits.", nameof(hexString));

        var arrayLength = (hexString.Length) / 2;
        var hexAsBytes = new byte[arrayLength];
        for (var i = 0; i < arrayLength; i++)
        {
            var substr = hexString.Substring(i * 2, 2);
            hexAsBytes[i] = byte.Parse(substr, NumberStyles.HexNumber);
        }

        return hexAsBytes;
    }

    /// <summary>
    /// Checks if given string is valid RegEx pattern.
    /// </summary>
    /// <param name="value">String value to check against.</param>
    /// <returns><see langword="true"/> for valid RegEx pattern, <see langword="false"/> otherwise.</returns>
    public static bool IsValidRegexPattern(this string value)
    {
        if (string.IsNullOrEmpty(value))
            return false;

        try
        {
            _ = Regex.Match(string.Empty, value);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Concatenates string values from a string collection, using provided value as separator in between.
    /// </summary> 
    /// <typeparam name="T">Enumerated values type.</typeparam>
    /// <param name="separator">String content which is used as a separator in between the enumarted strings.</param>
    /// <param name="values">Sting collection to by joined.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
    /// <returns>Concatenated string values from collection.</returns>
    public static async Task<string> JoinAsync<T>(string separator, IAsyncEnumerable<T> values, CancellationToken cancellationToken = default)
    {
        var result = new StringBuilder();
        var hasPrior = false;
        await foreach (var item in values
            .WithCancellation(cancellationToken)
            .ConfigureAwait(false))
        {
            if (hasPrior)
                _ = result.Append(separator).Append(item);
            else
            {
                _ = result.Append(item);
                hasPrior = true;
            }
        }

        return result.ToString();
    }

    private static readonly Dictionary<Type, Func<string, IFormatProvider?, object?>> knownParsers = new()
    {
        { typeof(string), (s, p) => s },
        { typeof(long), (s, p) => long.TryParse(s, NumberStyles.Integer, p ?? CultureInfo.InvariantCulture, out var lvalue) ? lvalue : long.Parse(s, NumberStyles.HexNumber, p ?? CultureInfo.InvariantCulture) },
        { typeof(ulong), (s, p) => ulong.TryParse(s, NumberStyles.Integer, p ?? CultureInfo.InvariantCulture, out var uvalue) ? uvalue : ulong.Parse(s, NumberStyles.HexNumber, p ?? CultureInfo.InvariantCulture) },
        { typeof(int), (s, p) => int.TryParse(s, NumberStyles.Integer, p ?? CultureInfo.InvariantCulture, out var ivalue) ? ivalue : int.Parse(s, NumberStyles.HexNumber, p ?? CultureInfo.InvariantCulture) },
        { typeof(uint), (s, p) => uint.TryParse(s, NumberStyles.Integer, p ?? CultureInfo.InvariantCulture, out var uivalue) ? uivalue : uint.Parse(s, NumberStyles.HexNumber, p ?? CultureInfo.InvariantCulture) },
        { typeof(short), (s, p) => short.TryParse(s, NumberStyles.Integer, p ?? CultureInfo.InvariantCulture, out var svalue) ? svalue : short.Parse(s, NumberStyles.HexNumber, p ?? CultureInfo.InvariantCulture) },
        { typeof(ushort), (s, p) => ushort.TryParse(s, NumberStyles.Integer, p ?? CultureInfo.InvariantCulture, out var usvalue) ? usvalue : ushort.Parse(s, NumberStyles.HexNumber, p ?? CultureInfo.InvariantCulture) },
        { typeof(sbyte), (s, p) => sbyte.TryParse(s, NumberStyles.Integer, p ?? CultureInfo.InvariantCulture, out var sbtvalue) ? sbtvalue : sbyte.Parse(s, NumberStyles.HexNumber, p ?? CultureInfo.InvariantCulture) },
        { typeof(byte), (s, p) => byte.TryParse(s, NumberStyles.Integer, p ?? CultureInfo.InvariantCulture, out var btvalue) ? btvalue : byte.Parse(s, NumberStyles.HexNumber, p ?? CultureInfo.InvariantCulture) },
        { typeof(float), (s, p) => float.Parse(s, NumberStyles.Float, p ?? CultureInfo.InvariantCulture) },
        { typeof(double), (s, p) => double.Parse(s, NumberStyles.Float, p ?? CultureInfo.InvariantCulture) },
        { typeof(decimal), (s, p) => decimal.Parse(s, NumberStyles.Float, p ?? CultureInfo.InvariantCulture) },
        { typeof(bool), (s, p) => bool.Parse(s) },
        { typeof(char), (s, p) => char.Parse(s) },
        { typeof(Guid), (s, p) => Guid.Parse(s, p ?? CultureInfo.InvariantCulture) },
        { typeof(DateTime), (s, p) => DateTime.Parse(s, p ?? CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal) },
        { typeof(DateTimeOffset), (s, p) => DateTimeOffset.Parse(s, p ?? CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal) }
    };

    internal static MethodInfo? GetParseFormattableMethodInfo(Type valueType, Type targetType)
        => IsReturnMethod(valueType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, [typeof(string), typeof(IFormatProvider)]), targetType);

    internal static MethodInfo? GetParseMethodInfo(Type valueType, Type targetType)
        => IsReturnMethod(valueType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, [typeof(string)]), targetType);

    internal static MethodInfo? IsReturnMethod(MethodInfo? method, Type returnType)
        => method is not null && method.IsStatic && returnType.IsAssignableFrom(method.ReturnType)
            ? method
            : null;

    /// <summary>
    /// Parses provided string value to <paramref name="targetType"/> value, with optionally provided <paramref name="provider"/>.
    /// </summary>
    /// <param name="value">String value to be parsed.</param>
    /// <param name="targetType">The type of value to parse.</param>
    /// <param name="provider">Extra provider to assist in parsing the value. Will be ignored on parsing types that do not use additional data to expand value parsing.</param>
    /// <returns><paramref name="targetType"/> parsed object.</returns>
    public static object? Parse(this string? value, Type targetType, IFormatProvider? provider = null)
    {
        var valueType = Nullable.GetUnderlyingType(targetType) ?? targetType;
        if (targetType == typeof(string))
            return value;

        if (value is null)
            return null;

        if (valueType.IsEnum)
            return EnumExtension.GetValue(valueType, value);

        Func<string, IFormatProvider?, object?>? kp;
        lock (knownParsers)
        {
            if (!knownParsers.TryGetValue(valueType, out kp))
            {
                if (GetParseFormattableMethodInfo(valueType, targetType) is { } parseMethod)
                    kp = (s, p) => parseMethod.Invoke(null, [s, p ?? CultureInfo.InvariantCulture]);
                else if (GetParseMethodInfo(valueType, targetType) is { } simpleParseMethod)
                    kp = (s, p) => simpleParseMethod.Invoke(valueType, [s]);
                else
                    kp = (s, p) => Convert.ChangeType(s, targetType, p ?? CultureInfo.InvariantCulture);

                knownParsers[valueType] = kp;
            }
        }

        return kp!(value, provider);
    }
}
