#nullable disable warnings
using System.Diagnostics.CodeAnalysis;

namespace Tortevik.Utils;

public static class GenericUtils
{
	/// <summary>
	/// Creates cloned instance with <see cref="ICloneable"/> implementation
	/// </summary>
	[return: NotNullIfNotNull(nameof(value))]
	public static T CreateClone<T>(this T value)
		where T : class, ICloneable =>
		value != null ? value.Clone() as T ?? throw new InvalidCastException("Unexpected clone type.") : default;

	#region Comparing to range

	/// <summary>
	/// Determines whether a value is between two values, with the option to enforce strict boundaries.
	/// </summary>
	public static bool IsBetween<T>(this T item, T start, T end, bool strictStart, bool strictEnd)
		where T : IComparable, IComparable<T>
	{
		var comparer = Comparer<T>.Default;
		var compareResult = comparer.Compare(item, start);

		// A strict start rejects an item equal to start (compare <= 0); a non-strict one rejects
		// only items below it (compare <= -1). E.g. 5 in 5..10 fails only with strictStart.
		if (compareResult <= 0 - (strictStart ? 0 : 1)) return false;

		compareResult = comparer.Compare(item, end);
		// Mirrors the start test: a strict end needs compare < 0, and a non-strict end also allows
		// equality (< 1).
		return compareResult < 0 + (strictEnd ? 0 : 1);
	}

	/// <summary>
	/// Checks whether a value is between two boundaries (inclusive).
	/// </summary>
	public static bool IsBetween<T>(this T item, T start, T end)
		where T : IComparable, IComparable<T>
	{
		var comparer = Comparer<T>.Default;
		return 0 <= comparer.Compare(item, start) && comparer.Compare(item, end) <= 0;
	}

	/// <summary>
	/// Checks whether a value is strictly between two boundaries (exclusive).
	/// </summary>
	public static bool IsStrictBetween<T>(this T item, T start, T end)
		where T : IComparable, IComparable<T>
	{
		var comparer = Comparer<T>.Default;
		return 0 < comparer.Compare(item, start) && comparer.Compare(item, end) < 0;
	}

	#endregion Comparing to range
}
