namespace Tortevik.Rest;

/// <summary>
/// Marks a property of a <see cref="RestRequest"/> that is sent under <see cref="Name"/>: as a request header, a query parameter
/// or a field of a form-url-encoded body (<see cref="Placement"/>).
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class RestRequestDataAttribute(string name, RestRequestDataAttribute.PlacementEnum placement = RestRequestDataAttribute.PlacementEnum.Header) : Attribute
{
	public string Name { get; } = name;

	public PlacementEnum Placement { get; } = placement;

	public enum PlacementEnum
	{
		Header,
		QueryParam,
		Body,
	}
}
