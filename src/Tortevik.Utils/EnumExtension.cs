/*
 * Converts enum members to text and back through reflection over their fields, and caches results
 * in two static dictionaries guarded by locks. GetName and the string TryGetValue share the first
 * cache, so a name lookup can hit an entry that GetName stored, and a successful reflection lookup
 * stores the member's name for later calls. The display helpers read DisplayAttribute texts cached
 * per member, name and UI culture. The number lookups scan Enum.GetValues without a cache.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Text;

namespace Tortevik.Utils;

public static class EnumExtension
{
	//  *****

	private static readonly Dictionary<EnumItemKey1, string> _cache1 = [];
		
	/// <summary>
	/// Records compare by value, so keys built from the same type and boxed member find the same
	/// entry.
	/// </summary>
	private record EnumItemKey1(Type Type, Enum Item);
		
	//  -----

	public static string GetName(this Enum value) => GetName(value.GetType(), value);
	/// <summary>
	/// Prefers the field's EnumMemberAttribute value, else the declared name; undefined values
	/// throw before the cache is touched.
	/// </summary>
	public static string GetName(Type enumType, Enum value)
	{
		var t = enumType;
		if (!Enum.IsDefined(enumType, value))
		{
			throw new ArgumentOutOfRangeException(nameof(value), $"Enum \"{t.FullName}\" does not contain a member with a value of \"{value}\".");
		}
		var k = new EnumItemKey1(t, value);
		if (!TryGetCached(_cache1, k, out var result))
		{
			var fieldInfo = t.GetField(value.ToString(), BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly);
			var attribute = fieldInfo?.GetCustomAttribute<EnumMemberAttribute>();
			result = attribute?.Value ?? Enum.GetName(enumType, value);
			// Another thread may have stored this key since the unlocked check; keeping its string
			// gives every caller the same instance.
			lock (_cache1)
			{
				if (_cache1.TryGetValue(k, out var value2))
				{
					result = value2;
				}
				else
				{
					_cache1[k] = result;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Reads take the same lock as writes, since Dictionary does not support a read running
	/// alongside a write.
	/// </summary>
	private static bool TryGetCached<TKey, TValue>(Dictionary<TKey, TValue> cache, TKey key, [MaybeNullWhen(false)] out TValue value) where TKey : notnull
	{
		lock (cache)
		{
			return cache.TryGetValue(key, out value);
		}
	}
		
	//  -----

	public static T GetValue<T>(string name) where T : struct, Enum => (T) GetValue(typeof(T), name);
	/// <summary>
	/// Returns the first key, in dictionary order, whose aliases contain the name; the cast to T?
	/// makes a miss yield null rather than the zero member.
	/// </summary>
	public static T? GetValue<T>(string name, Dictionary<T, string[]> map, StringComparison stringComparison = StringComparison.InvariantCultureIgnoreCase) where T : struct, Enum => map
		.Where(p => p.Value.Any(v => string.Equals(v, name, stringComparison)))
		.Select(p => p.Key)
		.Cast<T?>()
		.FirstOrDefault();
	public static Enum GetValue(Type enumType, string name) => TryGetValue(enumType, name, out var v) ? v : throw new ArgumentOutOfRangeException(nameof(name), $"Enum \"{enumType.FullName}\" does not contain a \"{name}\" member.");
		
	//  -----

	public static bool TryGetValue<T>(this string name, [NotNullWhen(true)] out T? enumValue)
		where T : struct, Enum
	{
		if (TryGetValue(typeof(T), name, out var value))
		{
			enumValue = (T) value;
			return true;
		}
		else
		{
			enumValue = default;
			return false;
		}
	}
	/// <summary>
	/// Searches cached strings first, then fields by EnumMemberAttribute value, then by field name;
	/// all comparisons are ordinal and case-sensitive.
	/// </summary>
	public static bool TryGetValue(Type enumType, string name, [NotNullWhen(true)] out Enum? enumValue)
	{
		EnumItemKey1? k;
		lock (_cache1)
		{
			k = _cache1
				.Where(p => p.Key.Type == enumType)
				.Where(p => p.Value == name)
				.Select(p => p.Key)
				.FirstOrDefault()
			;
		}
		if (k == null)
		{
			// For a field Active with EnumMember value "on", "on" matches in the attribute pass
			// and "Active" in the name pass; both give the same member.
			var fieldInfos = enumType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly);
			var fieldInfo = fieldInfos
				.Where(p => p.GetCustomAttribute<EnumMemberAttribute>()?.Value == name)
				.FirstOrDefault()
				?? fieldInfos.Where(p => p.Name == name)
					.FirstOrDefault()
			;
			enumValue = fieldInfo?.GetValue(null) as Enum;
			if (enumValue != null)
			{
				k = new(enumType, enumValue);
				lock (_cache1)
				{
					// Caches the GetName string, so after "Active" resolves the entry holds "on",
					// and later "Active" lookups repeat the reflection.
					if (!_cache1.ContainsKey(k))
					{
						_cache1[k] = GetName(enumType, enumValue);
					}
				}
				return true;
			}
			return false;
		}
		else
		{
			enumValue = k.Item;
			return true;
		}
	}

	//  *****

	private static readonly Dictionary<EnumItemKey2, EnumItemData> _cache2 = [];
		
	private record EnumItemKey2(Enum Item, string Name, string UiCultureName);
	private class EnumItemData(string displayName, string displayShortName, string description, string prompt, int? order)
	{
		public string DisplayName { get; } = displayName;
		public string DisplayShortName { get; } = displayShortName;
		public string Description { get; } = description;
		public string Prompt { get; } = prompt;
		public int? Order { get; } = order;
	}

	//  -----

	private static EnumItemData GetEnumMemberData(Enum item, string name)
	{
		// Keys include the UI culture name so localized texts for one culture are never served to
		// another; with no DisplayAttribute both display names are the name and the other texts
		// are empty.
		var culture = CultureInfo.CurrentUICulture;
		var k = new EnumItemKey2(item, name, culture.Name);
		if (!TryGetCached(_cache2, k, out var result))
		{
			var fieldInfo = item.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
			var attribute = fieldInfo?.GetCustomAttribute<DisplayAttribute>(false);
			string displayName, displayShortName;
			string description, prompt;
			int? order;
			if (attribute == null)
			{
				displayName = displayShortName = name;
				description = prompt = string.Empty;
				order = null;
			}
			else if (attribute.ResourceType == null)
			{
				// Attribute strings are used literally; ShortName falls back to the resolved
				// display name, and Order stays null when unset.
				displayName = attribute.Name ?? name;
				displayShortName = attribute.ShortName ?? displayName;
				description = attribute.Description ?? string.Empty;
				prompt = attribute.Prompt ?? string.Empty;
				order = attribute.GetOrder();
			}
			else
			{
				// The resource type needs a public static ResourceManager property, as generated
				// resource classes have; otherwise InvalidOperationException is thrown.
				var propertyInfo = attribute.ResourceType.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.Static | BindingFlags.GetProperty);
				var manager = propertyInfo?.GetValue(null) as ResourceManager ?? throw new InvalidOperationException($"Invalid ResourceType. Specified: '{attribute.ResourceType.FullName}'.");
				// Here attribute strings are resource keys for the captured culture; a missing key
				// falls back as an absent string would.
				displayName = !string.IsNullOrEmpty(attribute.Name) ? manager.GetString(attribute.Name, culture) ?? name : name;
				displayShortName = !string.IsNullOrEmpty(attribute.ShortName) ? manager.GetString(attribute.ShortName, culture) ?? displayName : displayName;
				description = !string.IsNullOrEmpty(attribute.Description) ? manager.GetString(attribute.Description, culture) ?? string.Empty : string.Empty;
				prompt = !string.IsNullOrEmpty(attribute.Prompt) ? manager.GetString(attribute.Prompt, culture) ?? string.Empty : string.Empty;
				order = attribute.GetOrder();
			}
				
			result = new(displayName, displayShortName, description, prompt, order);
			lock (_cache2)
			{
				if (_cache2.TryGetValue(k, out var data))
				{
					result = data;
				}
				else
				{
					_cache2.Add(k, result);
				}
			}
		}
		return result;
	}
		
	/// <summary>
	/// A blank name means the member's ToString text; an undefined 5 has no field named "5", so it
	/// returns "5".
	/// </summary>
	public static string GetDisplayName(this Enum item, string? name = null)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			name = item.ToString();
		}
		var data = GetEnumMemberData(item, name);
		return data.DisplayName;
	}
	public static string GetDisplayShortName(this Enum item, string? name = null)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			name = item.ToString();
		}
		var data = GetEnumMemberData(item, name);
		return data.DisplayShortName;
	}
	public static string GetDescription(this Enum item, string? name = null)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			name = item.ToString();
		}
		var data = GetEnumMemberData(item, name);
		return data.Description;
	}
	public static string GetPrompt(this Enum item, string? name = null)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			name = item.ToString();
		}
		var data = GetEnumMemberData(item, name);
		return data.Prompt;
	}
	/// <summary>
	/// Gives defaultOrder when there is no attribute or no Order; the other getters differ only in
	/// the field returned.
	/// </summary>
	public static int GetDisplayOrder(this Enum item, string? name = null, int defaultOrder = 0)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			name = item.ToString();
		}
		var data = GetEnumMemberData(item, name);
		return data.Order ?? defaultOrder;
	}

	public static T GetValue<T>(long value) where T : struct, Enum => (T) GetValue(typeof(T), value);
	public static Enum GetValue(Type enumType, long value) => TryGetValue(enumType, value, out var v) ? v : throw new ArgumentOutOfRangeException(nameof(value), $"Enum \"{enumType.FullName}\" does not contain a member with a value of \"{value:d}\".");
	public static bool TryGetValue<T>(long value, [NotNullWhen(true)] out T? enumValue)
		where T : struct, Enum
	{
		if (TryGetValue(typeof(T), value, out var p))
		{
			enumValue = (T) p;
			return true;
		}
		else
		{
			enumValue = default;
			return false;
		}
	}
	/// <summary>
	/// Returns the first member in Enum.GetValues order whose Convert.ToInt64 equals the number,
	/// else false with null.
	/// </summary>
	public static bool TryGetValue(this Type enumType, long value, [NotNullWhen(true)] out Enum? enumValue)
	{
		enumValue = Enum.GetValues(enumType)
			.Cast<Enum>()
			.Where(p => Convert.ToInt64(p) == value)
			.FirstOrDefault();
		return enumValue != null;
	}
}
