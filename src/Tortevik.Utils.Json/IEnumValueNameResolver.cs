namespace Tortevik.Utils.Json;

/// <summary>
/// Maps enum values to the names they have in JSON and back.
/// </summary>
public interface IEnumValueNameResolver<T> where T : struct, Enum
{
	/// <summary>
	/// Unknown names may throw; JSON converters wrap or rethrow such exceptions.
	/// </summary>
	T NameToValue(string name);

	string ValueToName(T value);
}
