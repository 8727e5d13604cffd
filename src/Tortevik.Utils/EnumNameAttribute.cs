namespace Tortevik.Utils;

/// <summary>
/// Gives an enum a short unique code, used to store its values as text (e.g. in job-run log parameters).
/// </summary>
[AttributeUsage(AttributeTargets.Enum)]
public sealed class EnumNameAttribute(string name) : Attribute
{
	/// <summary>
	/// Stored text depends on this code, so it must stay stable once data exists.
	/// </summary>
	public string Name { get; } = name;
}
