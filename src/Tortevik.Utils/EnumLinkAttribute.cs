namespace Tortevik.Utils;

/// <summary>
/// Links an enum member to a member of another enum (read by <see cref="EnumLinkExtension"/> in both directions).
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public sealed class EnumLinkAttribute(Type enumType, object enumValue) : Attribute
{
	/// <summary>
	/// AllowMultiple lets one member link to several enums.
	/// </summary>
	public Type EnumType { get; } = enumType;

	public object EnumValue { get; } = enumValue;
}
