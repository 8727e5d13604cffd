namespace Tortevik.SqlBak3.App.Source.Common;

/// <summary>
/// The connection settings of a source (SQL Server, MySQL, PostgreSQL).
/// </summary>
public interface ISourceSettingsBase
{
}
