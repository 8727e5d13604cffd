using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Tortevik.Utils;

public static class EnumerableExtension
{
	/// <summary>
	/// A null item still yields a one-element sequence.
	/// </summary>
	public static IEnumerable<T> Enumerate<T>(this T item)
	{
		yield return item;
	}

	public static IEnumerable<T> Enumerate<T>(params T[] items) => items;

	/// <summary>
	/// An array is returned as the same instance, not copied, so changes to the result reach the
	/// source.
	/// </summary>
	public static T[] ToArrayIfNotArray<T>(this IEnumerable<T> items) => items as T[] ?? [.. items];

	public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IEnumerable<T>? items) => items == null || !items.Any();

	/// <summary>
	/// Checks one element only.
	/// </summary>
	public static bool IsNullOrEmpty([NotNullWhen(false)] this IEnumerable? items) => items == null || !items.GetEnumerator().MoveNext();

	public static IEnumerable<T> NotNullOrEmpty<T>(this IEnumerable<T>? items, IEnumerable<T> fallback) => items.IsNullOrEmpty() ? fallback : items;

	public static T[] OrEmpty<T>(this T[]? items) => items ?? [];
}

public static class ArrayEnumerableExtension
{
	/// <summary>
	/// Enumerates the elements of an array (not the array as one item).
	/// </summary>
	public static IEnumerable<T> Enumerate<T>(this T[] items) => items;
}
