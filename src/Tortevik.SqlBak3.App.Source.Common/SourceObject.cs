using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Source.Common;

/// <summary>
/// Represents a general object in the data source.
/// </summary>
public abstract class SourceObject
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SourceObject"/> class.
    /// </summary>
    /// <param name="name">
    /// The name of the data source object.
    /// </param>
    /// <param name="objectType">
    /// The type of the data source object.
    /// </param>
    protected SourceObject(string name, SourceObjectTypeEnum objectType)
    {
        Name = name;
        this.ObjectType = objectType;
    }

    /// <summary>
    /// Gets the type of the data source object.
    /// </summary>
    public SourceObjectTypeEnum ObjectType { get; }

    /// <summary>
    /// Gets the name of the data source object.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Each subclass decides whether the object is shown; CommonSourceObject always returns false
    /// here.
    /// </summary>
    public abstract bool IsVisible { get; }
    /// <summary>
    /// Each subclass decides whether the object may be backed up; CommonSourceObject always returns
    /// false here.
    /// </summary>
    public abstract bool IsBackupAllowed { get; }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString() => $"{nameof(Name)}:\"{Name}\"; {nameof(ObjectType)}:\"{ObjectType}\"";
}
