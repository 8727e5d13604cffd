/*
 * Lists three command execution modes: automatic, command-line argument and file, stored as short
 * values.
 */
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.Command;

[EnumName("MySSQLCEM")]
public enum CommandExecModeEnum : short
{
  Auto,
  CommandLineArg,
  File,
}
