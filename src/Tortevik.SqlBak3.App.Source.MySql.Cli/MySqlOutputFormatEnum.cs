/*
 * Lists two client output formats, plain text and XML, with plain as zero.
 */
namespace Tortevik.SqlBak3.App.Source.MySql.Cli;

internal enum MySqlOutputFormatEnum : short
{
  Plain = 0,
  Xml,
}
