/*
 * Holds the job and source identifiers, the two notifier callbacks and the optional
 * temporary-objects handler for a dump backup; the second constructor copies all of them from an
 * ObjectBackupContext.
 */
using Tortevik.SqlBak3.App.Source.Common;
using System.Diagnostics.CodeAnalysis;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Dump {
    class DumpBackupContext {
        public DumpBackupContext() {
        }

        /// <summary>
        /// SetsRequiredMembers lets callers use this constructor without an object initializer,
        /// because it assigns SourceId and both required notifiers itself.
        /// </summary>
        [SetsRequiredMembers]
        public DumpBackupContext(ObjectBackupContext backupContext) {
            JobId = backupContext.JobId;
            JobRunId = backupContext.JobRunId;
            SourceId = backupContext.SourceId;
            NotifyBackupStartedAsync = backupContext.NotifyBackupStartedAsync;
            NotifyBackupSpecificInfoAsync = backupContext.NotifyBackupSpecificInfoAsync;
            TemporaryObjectsHandler = backupContext.TemporaryObjectsHandler;
        }

        public string? JobId { get; init; }
        public string? JobRunId { get; init; }
        public required string SourceId { get; init; }
        public required BackupStartedAsyncNotifier NotifyBackupStartedAsync { get; init; }
        public required BackupSpecificInfoAsyncNotifier NotifyBackupSpecificInfoAsync { get; init; }
        public Tortevik.TemporaryObjects.ITemporaryObjectsHandler? TemporaryObjectsHandler { get; init; }
    }
}
