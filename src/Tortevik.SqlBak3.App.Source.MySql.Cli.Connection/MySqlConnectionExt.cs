using Tortevik.Common;
using Tortevik.SqlBak3.App.Source.MySql.Helpers;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.Connection
{
    /// <summary>
    /// MySQL CLI connection extensions.
    /// </summary>
    internal static class MySqlConnectionExt
    {
        /// <summary>
        /// Gets the file path to a temporary file containing MySQL connection settings.
        /// </summary>
        /// <param name="connection">MySQL CLI connection.</param>
        /// <returns>MySQL temporary file containing connection settings.</returns>
        /// <exception cref="DevException"></exception>
        internal static string GetConnectionSettingsFilePath(this MySqlConnection connection)
        {
            // A null file name means the connection has not been opened; the explicit throw
            // replaces the ArgumentNullException that Path.Combine would raise.
            return Path.Combine(connection.WorkingFolder, connection.ConnectionSettingsFileName
                ?? throw new DevException($"MySQL CLI connection is not opened."));
        }

        /// <summary>
        /// Enumerates common MySQL console program arguments.
        /// </summary>
        /// <param name="mySqlProgram">MySQL program type.</param>
        /// <param name="programVersion">MySQL program version.</param>
        /// <returns>Enumerated MySQL console program arguments.</returns>
        internal static IEnumerable<string> EnumerateCommonCliArguments(
            this MySqlConnection connection,
            MySqlProgramEnum mySqlProgram,
            Version? programVersion = null)
        {
            // This is an iterator, so the DevException for an unopened connection is raised only
            // when enumeration starts, not when this method is called.
            var settingsFilePath = MySqlHelper.EscapeConsoleFilePathArgumentValue(connection.GetConnectionSettingsFilePath(), mySqlProgram);
            // MySQL client programs accept --defaults-extra-file only as the first option, so it
            // is yielded before any argument taken from the settings.
            yield return $"{MySqlCliHelper.ConsoleArgumentNamePrefix}defaults-extra-file=\"{settingsFilePath}\"";

            // The as cast yields null when Settings does not implement IMySqlSettings.
            var settings = connection.Settings as IMySqlSettings;
            foreach (var cliArg in MySqlCliArgumentAttribute.EnumerateCliArguments(settings,
                     new() { Program = mySqlProgram, ProgramVersion = programVersion }))
                yield return cliArg;
        }
    }
}
