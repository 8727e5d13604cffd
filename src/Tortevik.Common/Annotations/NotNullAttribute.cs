namespace Tortevik.Common.Annotations;

/// <summary>
/// Marks a member that never returns null.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
public sealed class NotNullAttribute : Attribute
{
}
