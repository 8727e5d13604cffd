/*
 * Finds enum members linked to members of another enum through EnumLinkAttribute on their fields.
 * GetMap builds one list per pair of enum types from links declared on either side, stores it
 * under a lock in Maps, and serves the opposite direction by swapping each stored pair.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Tortevik.Utils;

public static class EnumLinkExtension
{
	private static readonly List<System.Collections.IEnumerable> Maps = [];
	private static IEnumerable<(T1, T2)> BuildMap<T1, T2>()
		where T1 : struct, Enum
		where T2 : struct, Enum
		=> typeof(T1).GetFields()
			.SelectMany(f => f.GetCustomAttributes<EnumLinkAttribute>()
				.Where(a => a.EnumType == typeof(T2))
				.Select(a => ((T1) f.GetValue(null)!, (T2) a.EnumValue))
			)
			.Distinct()
	;
	private static IEnumerable<(T1, T2)> GetMap<T1, T2>()
		where T1 : struct, Enum
		where T2 : struct, Enum
	{
		lock (Maps)
		{
			var map = Maps.OfType<IEnumerable<(T1, T2)>>()
				.FirstOrDefault();
			if (map == null)
			{
				var rMap = Maps.OfType<IEnumerable<(T2, T1)>>()
					.FirstOrDefault();
				if (rMap == null)
				{
					map = BuildMap<T1, T2>();
					rMap = BuildMap<T2, T1>();
					// Reversing the links declared on T2 and uniting them with T1's lets a link
					// written on either enum work both ways, without duplicates.
					map = [.. map.Union(rMap.Select(p => (p.Item2, p.Item1)))];
					Maps.Add(map);
					return map;
				}
				else
				{
					return rMap
						.Select(p => (p.Item2, p.Item1));
				}
			}
			else
			{
				return map;
			}
		}
	}
	public static IEnumerable<TLinkedEnum> EnumerateEnumLinks<TLinkedEnum, TEnum>(this TEnum value)
		where TLinkedEnum : struct, Enum
		where TEnum : struct, Enum
		=> Enum.IsDefined(value)
			? GetMap<TEnum, TLinkedEnum>()
				.Where(p => p.Item1.Equals(value))
				.Select(p => p.Item2)
			: Enumerable.Empty<TLinkedEnum>()
	;
}
