/*
 * Builds, loads and saves the CLI application's settings object, stored as JSON in the user's home
 * folder. LoadFromJsonFileAsync resolves the file path, deserializes and validates an
 * AppSettingsDc, then FromDc maps that data contract onto a new SqlBakCliApp. CreateEmptyAsync
 * takes the same route with an empty contract and does not read the file. SaveToJsonFileAsync
 * reverses the mapping through ToDc and writes to the path the instance was created with.
 */
using Microsoft.Extensions.Logging;
using System.Reflection;
using System.Text.Json;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.SqlBak3.App.Logging;
using Tortevik.SqlBak3.App.Utils.Shell;
using System.Net;
using Tortevik.Utils;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Notification;
using System.ComponentModel.DataAnnotations;
using Tortevik.SqlBak3.App.SqlBakCli.DC.App;
using Tortevik.SqlBak3.App.SqlBakCli.DC;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Utils;
using Tortevik.SqlBak3.Common;
using Tortevik.SqlBak3.App.Source.MsSql;
using Tortevik.SqlBak3.App.Source.MySql;
using Tortevik.SqlBak3.App.Source.PgSql;

namespace Tortevik.SqlBak3.App.SqlBakCli.Common
{
    internal partial class SqlBakCliApp : ISqlBakCliApp
    {
        /// <summary>
        /// The initializer in FromDc overwrites AgentName, so the machine name set here is only the
        /// starting value.
        /// </summary>
        protected SqlBakCliApp(string appSettingsFilePath)
        {
            AgentName = Environment.MachineName;
            AppSettingsFilePath = appSettingsFilePath;
            UrlBuilder = new CliAppUrlBuilder();
        }
        public string ProducerName => "Tortevik.NET";
        public string ProductName => "SqlBak CLI";
        public string ProductShortName => "SqlBak CLI";
        public string ProductFolderName => "sqlbak-cli";
        public string ProducerFolderName => "tortevik.net";
        public string AgentId => string.Empty;

        public IPathResolver GetPathResolver()
        {
            // Besides the shell variables, a permanent resolver answers "app_temp_folder"
            // (case-insensitive) with GetTempFolderPath(); for any other name the lambda yields
            // NormalizePath(null).
            var ret = new PathResolver((Func<string, string?>)PathResolver.ShellVarResolver);
            ret.RegisterPermanentVarRezolver((p) =>
                PathResolver.NormalizePath(string.Equals(p, "app_temp_folder", StringComparison.InvariantCultureIgnoreCase) ? GetTempFolderPath() : null)
            );
            return ret;
        }

        public static async Task<string> BuildAppSettingsFilePathAsync(string? userName, ILogger? logger = default, CancellationToken cancellationToken = default)
        {
            // Example: an entry assembly at /opt/app/sqlbak-cli.dll and a home of /home/u give
            // /home/u/.sqlbak-cli/sqlbak-cli.json.
            var baseFileName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location).NotNullOrEmpty("sqlbak-cli");
            var userHomePath = await CommandHandler.GetUserHomePathAsync(userName, logger, cancellationToken).ConfigureAwait(false);
            return Path.Combine(userHomePath, ".sqlbak-cli", $"{baseFileName}.json");
        }

        public static async Task<SqlBakCliApp> LoadFromJsonFileAsync(string? filePath = default, ILogger? logger = default, CancellationToken cancellationToken = default)
        {
            // A null path means the default per-user path for the current user.
            filePath ??= await BuildAppSettingsFilePathAsync(default, logger, cancellationToken).ConfigureAwait(false);
            AppSettingsDc? dataContract;
            // A missing file is not an error; the app is then built from an empty contract.
            if (File.Exists(filePath))
            {
                await using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    dataContract = await JsonSerializer.DeserializeAsync<AppSettingsDc>(
                        stream,
                        options: JsonHelper.JsonSerializerOptions,
                        cancellationToken).ConfigureAwait(false);
                }
                // A file whose JSON is the literal null deserializes to null, skips validation and
                // ends up as an empty contract at the return.
                if (dataContract != null)
                {
                    // "$" is the root prefix for each error path; the messages are joined one per
                    // line, so a single error aborts loading and all errors are reported together.
                    var validationResults = dataContract.Validate("$");
                    var msg = string.Join(Environment.NewLine, validationResults.Select(p => $"{p.Path}: {p.ErrorMessage}"));
                    if (msg != string.Empty)
                    {
                        throw new InvalidOperationException($"File \"{filePath}\" contains invalid JSON.{Environment.NewLine}{msg}");
                    }
                }
            }
            else
            {
                dataContract = default;
            }
            return FromDc(dataContract ?? new(), filePath);
        }

        public async Task SaveToJsonFileAsync(CancellationToken cancellationToken = default)
        {
            var filePath = this.AppSettingsFilePath;
            var folderPath = Path.GetDirectoryName(filePath);
            // GetDirectoryName returns an empty string for a bare file name, and then no folder is
            // created.
            if (!string.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            // Smtp is the only optional section: a null DefaultSmtpSettings is saved as null
            // rather than as an empty object.
            var dataContract = new AppSettingsDc
            {
                AgentName = this.AgentName,
                TempFolder = this.TempFolderPath,
                Logging = LoggingSettings.ToDc(),
                WebProxy = DefaultWebProxySettings.ToDc(),
                FtpProxy = DefaultFtpProxySettings.ToDc(),
                SftpProxy = DefaultSftpProxySettings.ToDc(),
                Smtp = DefaultSmtpSettings?.ToDc(),
                Sources = new()
                {
                    MsSql = MsSqlSettings.ToDc(),
                    MySql = MySqlSettings.ToDc(),
                    PgSql = PgSqlSettings.ToDc(),
                },
            };
            // Serializing into memory first means a serialization failure or cancellation happens
            // before FileMode.Create truncates the existing settings file.
            await using (var memoryStream = new MemoryStream())
            {
                await JsonSerializer.SerializeAsync(
                    memoryStream,
                    dataContract,
                    JsonHelper.JsonSerializerOptions,
                    cancellationToken).ConfigureAwait(false);
                // SerializeAsync leaves the position at the end; without this reset CopyTo would
                // copy nothing and the file would be left empty.
                memoryStream.Position = 0; // ! MUST !
                // FileShare.None keeps other processes from opening the file while it is being
                // rewritten.
                await using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    memoryStream.CopyTo(fileStream);
                    await fileStream.FlushAsync(cancellationToken).ConfigureAwait(false);
                };
            };
        }

        public static async Task<SqlBakCliApp> CreateEmptyAsync(string? filePath = default, ILogger? logger = default, CancellationToken cancellationToken = default)
        {
            filePath ??= await BuildAppSettingsFilePathAsync(default, logger, cancellationToken).ConfigureAwait(false);
            // Any existing file at filePath is ignored, and a later save overwrites it.
            return FromDc(new(), filePath);
        }

        private static SqlBakCliApp FromDc(AppSettingsDc dataContract, string filePath)
        {
            // Sources may be null; the null-conditional access then passes null to each source's
            // FromDc.
            return new(filePath)
            {
                LoggingSettings = dataContract.Logging.FromDc(),
                DefaultFtpProxySettings = dataContract.FtpProxy.FromDc(),
                DefaultSftpProxySettings = dataContract.SftpProxy.FromDc(),
                DefaultSmtpSettings = dataContract.Smtp?.FromDc(),
                DefaultWebProxySettings = dataContract.WebProxy.FromDc(),
                TempFolderPath = dataContract.TempFolder,
                AgentName = dataContract.AgentName.NotNullOrWhiteSpace(() => Environment.MachineName),
                MsSqlSettings = (dataContract.Sources?.MsSql).FromDc(),
                MySqlSettings = (dataContract.Sources?.MySql).FromDc(),
                PgSqlSettings = (dataContract.Sources?.PgSql).FromDc(),
            };
        }

        /// <summary>
        /// Only the product URL is supplied; every account, agent, job and support link is null for
        /// the CLI.
        /// </summary>
        private class CliAppUrlBuilder : ISqlBakAppUrlBuilder
        {
            public string? GetProductUrl() => "https://www.vendor.example/backup-cli";
            public string? GetAccountUrl() => null;
            public string? GetAgentUrl(string agentGlobalId) => null;
            public string? GetJobRunUrl(string jobRunGlobalId) => null;
            public string? GetJobUrl(string jobGlobalId) => null;
            public string? GetSupportUrl() => null;
        }
    }
}
