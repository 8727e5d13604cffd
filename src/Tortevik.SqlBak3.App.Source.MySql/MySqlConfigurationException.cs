using Tortevik.SqlBak3.App.Source.Common.Exceptions;

namespace Tortevik.SqlBak3.App.Source.MySql;

/// <summary>
/// The MySQL server is not set up for what was asked (e.g. a binary log backup while the binary log is off).
/// </summary>
public class MySqlConfigurationException(string message) : SourceException(message);
