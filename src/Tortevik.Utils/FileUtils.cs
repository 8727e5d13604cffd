/*
 * Turns arbitrary strings into usable file names and byte counts into short size strings.
 * EscapeFileName tests the whole name against the reserved-device pattern first; a match is only
 * prefixed with the replacement character, and any other name has each invalid character replaced.
 * ToHumanFileSize picks a 1024-based unit, scales the size, formats it with the current UI culture
 * and appends that unit's text from the resource list.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Tortevik.Utils;

/// <summary>
/// File Utils
/// </summary>
public static partial class FileUtils
{
	/// <summary>
	/// Characters to be replaced into the invalid characters
	/// </summary>
	public const char CharToReplaceInvalidChars = '_';

	#region RegexFactories

	[GeneratedRegex(@"^((LPT|COM)\d|AUX|PRN|NUL|CON|CONIN\$|CONOUT\$|CLOCK\$)\.*$", RegexOptions.Singleline | RegexOptions.IgnoreCase)]
	public static partial Regex GetReservedFileNamesRegex();
	/// <summary>
	/// Matches the first dot of a name made only of dots, leading or trailing whitespace, quotes,
	/// wildcards, colons, angle brackets, slashes, pipes and control characters; "a:b " becomes
	/// "a_b_" and ".." becomes "_.".
	/// </summary>
	[GeneratedRegex(@"^\.(?=\.*$)|^\s|\s$|[\""*:<>?\/\\|\x00-\x1F]", RegexOptions.Singleline | RegexOptions.IgnoreCase)]
	public static partial Regex GetInvalidFileNameCharsRegex();

	#endregion RegexFactories

	/// <summary>
	/// To escape file name
	/// </summary>
	public static string EscapeFileName(string fileName) => GetReservedFileNamesRegex().IsMatch(fileName) ? $"{CharToReplaceInvalidChars}{fileName}" : GetInvalidFileNameCharsRegex().Replace(fileName, CharToReplaceInvalidChars.ToString());

	/// <summary>
	/// To make human redable file size string
	/// </summary>
	public static string ToHumanFileSize(long size, byte? precision = 2, bool truncateTrailingZeros = false) => ToHumanFileSize(size, $"n{precision ?? 8}", truncateTrailingZeros);
	public static string ToHumanFileSize(long size, string numberFormat, bool truncateTrailingZeros = false)
	{
		if (size < 0)
		{
			return Resources.UtilsStrings.InvalidFileSize;
		}

		// The index is the base-1024 logarithm rounded down, with zero mapped to index 0; 1536
		// gives floor(1.058) = 1, so the value is 1.5 with the second unit.
		var idx = size > 0 ? (int)Math.Floor(Math.Log(size) / Math.Log(Sizes.KB)) : 0;

		var units = Resources.UtilsStrings.FileSizeUnits.Split(';');

		var nf = NumberFormatInfo.GetInstance(CultureInfo.CurrentUICulture);

		var result = (size / Math.Pow(Sizes.KB, idx)).ToString(numberFormat, nf);

		if (truncateTrailingZeros && result.Contains(nf.NumberDecimalSeparator))
		{
			// Zeros are trimmed first and then a dangling separator, so "1.50" becomes "1.5" and
			// "2.00" becomes "2".
			result = Regex.Replace(result.Trim().TrimEnd('0'), Regex.Escape(nf.NumberDecimalSeparator) + "$", string.Empty, RegexOptions.Singleline);
		}

		result += " " + units[idx];

		return result;
	}

	/// <summary>
	/// File size consts
	/// </summary>
	public static class Sizes
	{
		/// <summary>kilo byte</summary>
		public const int KB = 1024;

		/// <summary>mega byte</summary>
		public const int MB = 1_048_576;

		/// <summary>giga byte</summary>
		public const int GB = 1_073_741_824;

		/// <summary>tera byte</summary>
		public const long TB = 1_099_511_627_776;

		/// <summary>peta byte</summary>
		public const long PB = 1_125_899_906_842_624;
	}
}
