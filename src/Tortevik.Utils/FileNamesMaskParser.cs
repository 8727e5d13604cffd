using System.Text.RegularExpressions;

namespace Tortevik.Utils;

/// <summary>
/// The mask is escaped, so only * and ? act as wildcards; matching is case-sensitive over the whole
/// name.
/// </summary>
public static class FileNamesMaskParser
{
	/// <summary>
	/// Whether the name matches the mask, where <c>*</c> stands for any characters and <c>?</c> for one; no mask matches every name.
	/// </summary>
	public static bool IsNameMatchMask(string name, string? mask) =>
		string.IsNullOrEmpty(mask) || Regex.IsMatch(name, "^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.Singleline);
}
