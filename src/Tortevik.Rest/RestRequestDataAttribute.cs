namespace Tortevik.Rest;

/// <summary>
/// Marks a property of a <see cref="RestRequest"/> that is sent as the request header <see cref="Name"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class RestRequestDataAttribute(string name) : Attribute
{
	public string Name { get; } = name;
}
