/*
 * Represents a MySQL command-line connection as a temporary option file in a working folder,
 * optionally reached through an SSH tunnel. OpenAsync checks a configured login-path, picks a
 * random file name, registers it as a temporary file, opens the tunnel, then writes a `[client]`
 * section with owner-only permissions, using Windows ACLs or a Unix file mode. The file on disk is
 * the connection state: IsOpened needs both the stored name and the file. CloseAsync disposes the
 * tunnel, deletes and unregisters the file, and clears the name. One semaphore serializes opening
 * and closing, and the server version is queried once and cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Connection;
using System.Linq;
using Tortevik.SqlBak3.Common.Source.MySql;
using Tortevik.SqlBak3.App.Source.Common.Exceptions;
using Tortevik.SqlBak3.App.Source.MySql.Data;
using Tortevik.Common;
using Tortevik.SqlBak3.Common;
using Tortevik.Ssh.Common;
using Tortevik.TemporaryObjects;
using Tortevik.SqlBak3.App.Utils.Shell;
using Tortevik.SqlBak3.App.Utils.Shell.Ext;
using Tortevik.SqlBak3.App.Utils.Cli;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli
{
    internal partial class MySqlConnection : IAsyncDisposable
    {
        /// <summary>
        /// One-slot lock shared by OpenAsync and CloseAsync; each checks IsOpened without it as a
        /// fast path and checks again after acquiring it.
        /// </summary>
        private readonly SemaphoreSlim _syncRoot = new(1, 1);
        private readonly ISshTunnelManager _sshTunnelManager;
        /// <summary>
        /// Set only by OpenSshTunnelAsync and cleared by CloseSshTunnel.
        /// </summary>
        private IDisposable? _sshTunnel;
        private readonly ILogger? _logger;
        /// <summary>
        /// Filled by the first GetMySqlVersionAsync call and kept for the object's lifetime.
        /// </summary>
        private MySqlVersionRecord? _mySqlVersionRecord;

        public MySqlConnection(IMySqlSettings settings, string workingFolder, ITemporaryObjectsHandler temporaryObjectsHandler, ISshTunnelManager sshTunnelManager, ILogger? logger)
        {
            Settings = settings;
            WorkingFolder = workingFolder;
            TemporaryObjectsHandler = temporaryObjectsHandler;
            _sshTunnelManager = sshTunnelManager;
            _logger = logger;
        }

        /// <summary>
        /// Replaced in OpenSshTunnelAsync by a copy whose host and port point at the tunnel's local
        /// end.
        /// </summary>
        public IMySqlSettings Settings { get; private set; }

        public string WorkingFolder { get; }

        /// <summary>
        /// Random name with a .myconf extension, relative to WorkingFolder; null while closed and
        /// after a failed open.
        /// </summary>
        public string? ConnectionSettingsFileName { get; private set; }

        /// <summary>
        /// Both conditions are needed: the name is set before the file is written, so a caller sees
        /// the connection as opened only once the file exists, and a file removed from disk makes
        /// this false even while the name is set.
        /// </summary>
        public bool IsOpened => ConnectionSettingsFileName is not null && File.Exists(Path.Combine(WorkingFolder, ConnectionSettingsFileName));

        public ITemporaryObjectsHandler TemporaryObjectsHandler { get; }

        /// <summary>
        /// ValidateLoginPathAsync forces this to true for its one program lookup and then restores
        /// the caller's value.
        /// </summary>
        internal bool UseDefaultSourceBinaryFolderOnly { get; set; }

        public async Task OpenAsync(CancellationToken cancellationToken = default)
        {
            if (IsOpened)
            {
                _logger?.LogDebug("Do not need to initialize the MySQL CLI connection. It's already opened.");
                return;
            }

            _logger?.LogDebug("Open MySQL CLI connection.");

            await _syncRoot.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (IsOpened)
                {
                    _logger?.LogDebug("Do not need to open the MySQL CLI connection. It's already opened.");
                    return;
                }

                // Runs before any file or tunnel exists, so a failed check leaves nothing to undo.
                var canOpen = await ValidateConnectionBeforeOpenAsync(cancellationToken).ConfigureAwait(false);

                if (!canOpen.IsSuccess)
                    throw new SourceConnectionException(canOpen.ErrorMessage!, null);

                ConnectionSettingsFileName = Path.ChangeExtension(Path.GetRandomFileName(), ".myconf");
                var filePath = Path.Combine(WorkingFolder, ConnectionSettingsFileName);
                // Registered before the tunnel and the write; the catch block below clears the
                // name but does not delete the file, so a file left by a later failure is still
                // known to the handler.
                TemporaryObjectsHandler?.RegisterFile(filePath);

                // Must come before the file is written, because it replaces Settings with the
                // tunnel's local host and port, which the file has to contain.
                await OpenSshTunnelAsync(cancellationToken).ConfigureAwait(false);

                if (OperatingSystem.IsWindows())
                {
                    await Windows.WriteConnectionConfigFileAsync(filePath, Settings, _logger, cancellationToken).ConfigureAwait(false);
                }
                else if (OperatingSystem.IsLinux())
                {
                    await Linux.WriteConnectionConfigFileAsync(filePath, Settings, _logger, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    throw new PlatformNotSupportedException();
                }

                _logger?.LogDebug("MySQL CLI connection opened.");
            }
            catch
            {
                // Rolls back so IsOpened is false and the tunnel is released; the exception still
                // reaches the caller.
                CloseSshTunnel();
                ConnectionSettingsFileName = null;
                throw;
            }
            finally
            {
                // Runs on every path, including the early return when another caller opened the
                // connection first.
                _syncRoot.Release();
            }
        }

        [SupportedOSPlatform("windows")]
        private static class Windows
        {
            /// <summary>
            /// Creates the folder if needed, then creates the file with an ACL granting full
            /// control to the current user only. When the volume has no ACL support or the user is
            /// unknown, the file gets default inherited permissions and a warning is logged.
            /// </summary>
            public static async Task WriteConnectionConfigFileAsync(string filePath, IMySqlSettings settings, ILogger? logger, CancellationToken cancellationToken)
            {
                var fileInfo = new FileInfo(filePath);
                var directoryInfo = fileInfo.Directory;

                if (directoryInfo is null)
                {
                    logger?.LogWarning("Could not get directory info for \"{filePath}\" file. File access control will not restricted.", fileInfo.FullName);
                }
                else
                {
                    if (!directoryInfo.Exists)
                    {
                        logger?.LogTrace("Creating directory \"{directoryPath}\".", directoryInfo.FullName);
                        directoryInfo.Create();
                    }
                }

                System.Security.Principal.SecurityIdentifier? currentUser;
                System.Security.AccessControl.FileSecurity? fileSecurity;

                if (directoryInfo?.IsACLSupported(null) ?? false)
                {
                    currentUser = System.Security.Principal.WindowsIdentity.GetCurrent()?.User;
                    if (currentUser is null)
                    {
                        logger?.LogWarning("Could not get current user identity. File access control will not restricted. File: \"{filePath}\".", fileInfo.FullName);
                        fileSecurity = null;
                    }
                    else
                    {
                        fileSecurity = new System.Security.AccessControl.FileSecurity();
                        // Blocks inheritance and drops inherited rules, so the single rule added
                        // below is the only access rule.
                        fileSecurity.SetAccessRuleProtection(true, false);
                        System.Security.AccessControl.FileSystemAccessRule fileSystemAccessRule = new(currentUser, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
                        fileSecurity.AddAccessRule(fileSystemAccessRule);
                    }
                }
                else
                {
                    currentUser = null;
                    fileSecurity = null;
                }

                if (fileSecurity is not null)
                {
                    logger?.LogTrace("Saving MySQL config to \"{filePath}\" file with full access for \"{currentUser}\" only.", filePath, currentUser?.Value);
                }
                else
                {
                    logger?.LogTrace("Saving MySQL config to \"{filePath}\" file.", filePath);
                }

                {
                    // FileMode.Create truncates an existing file; the inner block closes the
                    // stream before the success log.
                    using var fileStream = fileInfo.Create(System.IO.FileMode.Create, System.Security.AccessControl.FileSystemRights.FullControl, System.IO.FileShare.Read, 1024, System.IO.FileOptions.None, fileSecurity);

                    await WriteToFileAsync(settings, fileStream, cancellationToken).ConfigureAwait(false);
                }

                logger?.LogTrace("MySQL config file successfuly saved: \"{filePath}\".", filePath);
            }
        }

        [SupportedOSPlatform("linux")]
        private static class Linux
        {
            /// <summary>
            /// UnixCreateMode gives read and write to the owner only, but it applies only when the
            /// file is newly created; an existing file keeps its mode and is truncated.
            /// </summary>
            public static async Task WriteConnectionConfigFileAsync(string filePath, IMySqlSettings settings, ILogger? logger, CancellationToken cancellationToken)
            {
                var folderPath = Path.GetDirectoryName(filePath);

                if (folderPath is null)
                {
                    logger?.LogWarning("Could not get directory info for \"{filePath}\" file.", filePath);
                }
                else
                {
                    if (!Directory.Exists(folderPath))
                    {
                        logger?.LogTrace("Creating directory \"{directoryPath}\".", folderPath);
                        _ = Directory.CreateDirectory(folderPath);
                    }
                }

                {
                    using var fileStream = new FileStream(filePath, new FileStreamOptions { Mode = FileMode.Create, Access = FileAccess.Write, UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite });

                    await WriteToFileAsync(settings, fileStream, cancellationToken).ConfigureAwait(false);
                }

                logger?.LogTrace("MySQL config file successfuly saved: \"{filePath}\".", filePath);
            }
        }

        /// <summary>
        /// Disposes the tunnel first, then deletes the file. If the delete throws, the name stays
        /// set and the file stays registered, so IsOpened can still be true and a later call
        /// retries the deletion.
        /// </summary>
        public async Task CloseAsync(CancellationToken cancellationToken = default)
        {
            if (IsOpened)
            {
                _logger?.LogDebug("Close MySQL CLI connection.");

                await _syncRoot.WaitAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    if (IsOpened)
                    {
                        CloseSshTunnel();

                        var filePath = this.GetConnectionSettingsFilePath();
                        try
                        {
                            if (File.Exists(filePath))
                            {
                                _logger?.LogTrace("Deleting MySQL config temporary file \"{filePath}\".", filePath);
                                File.Delete(filePath);
                            }
                        }
                        catch
                        {
                            _logger?.LogError("Failed to delete temporary file \"{filePath}\".", filePath);
                            throw;
                        }

                        TemporaryObjectsHandler?.UnregisterFile(filePath);

                        ConnectionSettingsFileName = null;
                        _logger?.LogDebug("MySQL CLI connection closed.");
                    }
                    else
                    {
                        _logger?.LogDebug("Do not need to close the MySQL CLI connection. It's not opened.");
                    }
                }
                finally
                {
                    _syncRoot.Release();
                }
            }
            else
            {
                _logger?.LogDebug("Do not need to close the MySQL CLI connection. It's not opened.");
            }
        }

        private async Task<bool> OpenSshTunnelAsync(CancellationToken cancellationToken)
        {
            if (Settings.SshTunnelSettings is null)
                return false;

            if (_sshTunnelManager is null)
                throw new DevException("Can't establish SSH tunnel connection. SSH tunnel manager is not set.");

            _logger?.LogDebug("Establishing SSH tunnel connection.");
            (_sshTunnel, var localPort) = await _sshTunnelManager.CreateOutgoingTunnelAsync(Settings.SshTunnelSettings, cancellationToken).ConfigureAwait(false);
            Settings = new MySqlObjectsHandler.MySqlSourceSettings(Settings) { Host = "127.0.0.1", Port = localPort }; // the programs connect to the tunnel's local end
            _logger?.LogDebug("SSH tunnel connection established.");

            return true;
        }

        private bool CloseSshTunnel()
        {
            if (_sshTunnel is null)
                return false;

            _logger?.LogDebug("Closing SSH tunnel connection.");
            // Takes the handle and clears the field in one atomic step, so only one caller
            // disposes it.
            Interlocked.Exchange(ref _sshTunnel, null)?.Dispose();
            _logger?.LogDebug("SSH tunnel connection closed.");

            return true;
        }

        /// <summary>
        /// First call runs the query through MySqlCommand and caches the row; later calls return
        /// the cached record. Having no row throws DevException.
        /// </summary>
        internal async Task<MySqlVersionRecord> GetMySqlVersionAsync(CancellationToken cancellationToken)
        {
            if (_mySqlVersionRecord is null)
            {
                var command = new MySqlCommand(this, "SELECT @@version AS Version, @@version_comment AS Comment, @@version_compile_os AS Os;", _logger);
                _mySqlVersionRecord = await command.SelectAsync<MySqlVersionRecord>()
                    .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false)
                    ?? throw new DevException("Failed to get MySQL version information: response is null.");
            }

            return _mySqlVersionRecord;
        }

        /// <summary>
        /// Only the LoginPath method is checked; every other method counts as valid.
        /// </summary>
        private async Task<ConnectionValidationResult> ValidateConnectionBeforeOpenAsync(CancellationToken cancellationToken)
        {
            return Settings.AuthMethod switch
            {
                MySqlConnectionAuthEnum.LoginPath => await ValidateLoginPathAsync(cancellationToken).ConfigureAwait(false),
                _ => new(true, null),
            };
        }

        /// <summary>
        /// Runs the config-editor tool, e.g. for login-path `backup`: `"&lt;path&gt;" print
        /// --login-path="backup"`. Expected output is a `[backup]` header followed by lines such as
        /// `user = "root"` and `password = *****`.
        /// </summary>
        private async Task<ConnectionValidationResult> ValidateLoginPathAsync(CancellationToken cancellationToken)
        {
            var loginPath = Settings.LoginPath ?? throw new DevException($"{nameof(Settings.LoginPath)} can't be empty.");
            // The tool is searched for in the default binary folder only; the previous flag value
            // is restored even if the lookup throws.
            var useDefaultSourceBinaryFolderOnly = UseDefaultSourceBinaryFolderOnly;
            UseDefaultSourceBinaryFolderOnly = true;
            string programFilePath;
            try
            {
                programFilePath = await MySqlProgramExt.GetMySqlProgramFilePathAsync(MySqlProgramEnum.MySqlConfigEditor, this, _logger, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                UseDefaultSourceBinaryFolderOnly = useDefaultSourceBinaryFolderOnly;
            }

            StringBuilder sb = new($"\"{programFilePath}\"");
            sb.AppendFormat(" {0}", "print").AppendFormat(" {0}{1}=\"{2}\"", "--", "login-path", loginPath);

            // Output is decoded as UTF-8 without a byte-order mark.
            var output = await CommandHandler.LoadConsoleOutputAsync(
                new CommandInfo(sb.ToString())
                {
                    Encoding = new UTF8Encoding(false)
                },
                new CommandContext(_logger),
                cancellationToken).ConfigureAwait(false);

            ConnectionValidationResult result;

            // The tool printing nothing is read as an unknown login-path.
            if (output.Count == 0)
            {
                result = new(false, "The specified login-path not found. Check the connection settings.");
            }
            else
            {
                var firstLine = output.First();
                var loginPathRegex = GetLoginPathNameRegex();
                var match = loginPathRegex.Match(firstLine);

                if (match.Success)
                {
                    var loginPathName = match.Groups["login_path"].Value;

                    // Case-sensitive ordinal match against the configured name.
                    if (loginPathName == loginPath)
                    {
                        var additionalValidationConditions = GetCredentialRules();

                        // Each rule must match at least one line after the header; the first
                        // failing rule's message is returned, or null when all pass. Example: a
                        // user line but no password line gives the password message.
                        var errorMessage = additionalValidationConditions
                            .Where(condition => !output.Skip(1).Any(x => condition.Regex.IsMatch(x)))
                            .Select(x => x.Message)
                            .FirstOrDefault();

                        result = new(errorMessage is null, errorMessage);
                    }
                    else
                    {
                        result = new(false, "Unexpected 'login-path' name.");
                    }
                }
                else
                {
                    result = new(false, "Unexpected 'login-path' format.");
                }
            }

            return result;
        }

        /// <summary>
        /// Captures the text between the brackets of the header line; Singleline lets the dot also
        /// match newlines.
        /// </summary>
        [GeneratedRegex(@"^\[(?'login_path'.*)\]$", RegexOptions.Singleline)]
        private static partial Regex GetLoginPathNameRegex();

        /// <summary>
        /// Needs a quoted value after `user =`, with optional spaces around the equals sign.
        /// </summary>
        [GeneratedRegex(@"^user\s*=\s*\"".*\""$")]
        private static partial Regex GetLoginPathUserRegex();

        /// <summary>
        /// Matches only a password shown as asterisks, as the tool masks it.
        /// </summary>
        [GeneratedRegex(@"^password\s*=\s*\*+$")]
        private static partial Regex GetLoginPathPasswordRegex();

        public async ValueTask DisposeAsync()
        {
            await DisposeAsync(true).ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Errors from CloseAsync are logged, not rethrown, so disposal does not fail because of
        /// them.
        /// </summary>
        private async Task DisposeAsync(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    await CloseAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Failed to dispose MySql CLI connection.");
                }
            }
        }

        /// <summary>
        /// Writes a `[client]` header, then one line per connection argument from the settings,
        /// built with an empty prefix. Disposing the writer also closes the file stream.
        /// </summary>
        private static async Task WriteToFileAsync(IMySqlSettings settings, FileStream fileStream, CancellationToken cancellationToken)
        {
            UTF8Encoding encoding = new(false);
            await using var streamWriter = new StreamWriter(fileStream, encoding);
            await streamWriter.WriteLineAsync("[client]".AsMemory(), cancellationToken).ConfigureAwait(false);

            foreach (var argLine in MySqlCliArgumentAttribute.EnumerateCliArguments(settings, new CliArgumentBuilderOptions<MySqlProgramEnum> { Program = MySqlProgramEnum.CommonConnection, OnlyProgramArguments = true, Prefix = string.Empty }))
                await streamWriter.WriteLineAsync(argLine.AsMemory(), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Order matters: ValidateLoginPathAsync reports the first rule that fails, so a missing
        /// user is reported before a missing password.
        /// </summary>
        internal static IEnumerable<(Regex Regex, string Message)> GetCredentialRules()
        {
            yield return (GetLoginPathUserRegex(), "User name is not specified at the login-path.");
            yield return (GetLoginPathPasswordRegex(), "User password is not specified at the login-path.");
        }

        /// <summary>
        /// Immutable outcome of the pre-open check; ErrorMessage is null on success and is passed
        /// to SourceConnectionException on failure.
        /// </summary>
        private class ConnectionValidationResult
        {
            public ConnectionValidationResult(bool isSuccess, string? errorMessage)
            {
                IsSuccess = isSuccess;
                ErrorMessage = errorMessage;
            }

            public bool IsSuccess { get; }

            public string? ErrorMessage { get; }
        }
    }
}
