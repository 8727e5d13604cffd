namespace Tortevik.SqlBak3.App.Source.MySql.Helpers;

/// <summary>
/// MySql is first, so it is the value of an unset field.
/// </summary>
internal enum MySqlDbmsEnum
{
  /// <summary>
  /// Defines a MySQL DBMS.
  /// </summary>
  MySql,

  /// <summary>
  /// Defines a MariaDb DBMS.
  /// </summary>
  MariaDb
}
