namespace Tortevik.SqlBak3.App.Source.Common;

using Tortevik.SqlBak3.Common.Source;

/// <summary>
/// Represents a general object in the data source.
/// </summary>
/// <param name="name">
/// The name of the data source object.
/// </param>
public sealed class CommonSourceObject(string name)
    : SourceObject(name, SourceObjectTypeEnum.Unknown)
{
    /// <summary>
    /// Objects of unknown type are never backed up and never shown.
    /// </summary>
    public override bool IsBackupAllowed => false;

    public override bool IsVisible => false;
}
