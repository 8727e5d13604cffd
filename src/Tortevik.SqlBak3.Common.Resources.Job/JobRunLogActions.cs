namespace Tortevik.SqlBak3.Common.Resources.Job {
    /// <summary>
    /// Class for job run log action values.
    /// </summary>
    public static class JobRunLogActions {
        /// <summary>
        /// Unexpected error
        /// </summary>
        public const string UnexpectedError1Action = "UnexpectedErrorE1";

        /// <summary>
        /// Job interrupted unexpectedly
        /// </summary>
        public const string JobInterruptedUnexpectedlyErrorAction = "JobInterruptedUnexpectedlyE";

        /// <summary>
        /// Backup job started
        /// </summary>
        public const string JobBeginInfo2Action = "JobBeginI2";

        /// <summary>
        /// Source objects backup started
        /// </summary>
        public const string SourceObjectsBackupInfo3Action = "SourceObjectsBackupI3";

        /// <summary>
        /// Run source maintainer
        /// </summary>
        public const string SourceMaintainingInfo3Action = "SourceMaintainingI3";

        /// <summary>
        /// Building a backup chain
        /// </summary>
        public const string BackupChainBuildInfo1Action = "BackupChainBuildI1";

        /// <summary>
        /// Backup chain builded
        /// </summary>
        public const string BackupChainBuildedInfo2Action = "BackupChainBuildedI2";

        /// <summary>
        /// Restoring database
        /// </summary>
        public const string DB_RestoreDatabaseInfo4Action = "DB_RestoreDatabaseI4";

        /// <summary>
        /// Verifying database
        /// </summary>
        public const string DB_VerifyDatabaseInfo3Action = "DB_VerifyDatabaseI3";

        /// <summary>
        /// Backup job end info
        /// </summary>
        public const string JobEndInfo2Action = "JobEndI2";

        /// <summary>
        /// Backup job end error
        /// </summary>
        public const string JobEndError3Action = "JobEndE3";

        /// <summary>
        /// Restriction
        /// </summary>
        public const string StoragesForBackupKindNotSpecifiedBackupError2Action = "StoragesForBackupKindNotSpecifiedBackupE2";

        /// <summary>
        /// Retention plan for other type of storage not be used
        /// </summary>
        public const string StoragesForBackupKindNotSpecifiedUploadError2Action = "StoragesForBackupKindNotSpecifiedUploadE2";

        /// <summary>
        /// Job cancelled by command
        /// </summary>
        public const string JobCancelledInfo2Action = "JobCancelledI2";

        /// <summary>
        /// Database status
        /// </summary>
        public const string DatabaseStatusInfo3Action = "DB_StatusI3";

        /// <summary>
        /// Database status with percent
        /// </summary>
        public const string DatabaseStatusInfo4Action = "DB_StatusI4";

        /// <summary>
        /// Database or directory object backup complete
        /// </summary>
        public const string ObjectBackupInfo5Action = "ObjectBackupI5";

        /// <summary>
        /// Database or directory object backup verification running
        /// </summary>
        public const string ObjectBackupVerificationInfo2Action = "ObjectBackupVerifyI2";

        /// <summary>
        /// Database or directory backup started
        /// </summary>
        public const string ObjectBackupInfo4ction = "ObjectBackupI4";

        /// <summary>
        /// Database restoring progress info
        /// </summary>
        public const string DatabaseRestoreProgressInfo5Action = "DB_RestoreProgressI5";

        /// <summary>
        /// Database restoring progress info
        /// </summary>
        public const string DatabaseRestoreProgressInfo4Action = "DB_RestoreProgressI4";

        /// <summary>
        /// Database restore (verify part) progress info
        /// </summary>
        public const string DatabaseRestoreVerifyProgressInfo5Action = "DB_RestoreVerifyProgressI5";

        /// <summary>
        /// Database or directory object backup error
        /// </summary>
        public const string ObjectBackupError4Action = "ObjectBackupE4";

        /// <summary>
        /// Uncomressed backup media size
        /// </summary>
        public const string BackupMediaSizeInfo1Action = "BackupMediaSizeI1";

        /// <summary>
        /// Uncomressed backup media size
        /// </summary>
        public const string BackupMediaInfoInfo3Action = "BackupMediaInfoI3";

        /// <summary>
        /// Comressed backup media size
        /// </summary>
        public const string BackupMediaCompressedInfoInfo3Action = "BackupMediaCompressedInfoI3";

        /// <summary>
        /// Comressed backup media size
        /// </summary>
        public const string BackupMediaCompressedSizeInfo1Action = "BackupMediaCompressedSizeI1";

        /// <summary>
        /// Compressing backup object
        /// </summary>
        public const string ObjectBackupCompressInfo3Action = "ObjectBackupCompressI3";

        /// <summary>
        /// Compressing backup object
        /// </summary>
        public const string ObjectBackupCompressToFileInfo2Action = "ObjectBackupCompressToFileI2";

        /// <summary>
        /// Compressing file
        /// </summary>
        public const string ObjectBackupFileCompressInfo1Action = "ObjectBackupFileCompressI1";

        /// <summary>
        /// Destination file size limit
        /// </summary>
        public const string DestinationFileSizeLimitInfo3Action = "DstFileSizeLimitI3";

        /// <summary>
        /// Compressing file
        /// </summary>
        public const string BackupMediaCompressWithVolumesInfo1Action = "BackupMediaCompressWithVolumesI1";

        /// <summary>
        /// Compressing file
        /// </summary>
        public const string ZeroCompressWithVolumesInfo1Action = "ZeroCompressWithVolumesI1";

        /// <summary>
        /// Upload backup media start
        /// </summary>
        public const string BackupMediaUploadInfo3Action = "BackupMediaUploadI3";

        /// <summary>
        /// Upload backup media completed
        /// </summary>
        public const string BackupMediaUploadInfo4Action = "BackupMediaUploadI4";

        /// <summary>
        /// Upload backup media start
        /// </summary>
        public const string FileUploadInfo4Action = "FileUploadI4";

        /// <summary>
        /// Download backup media start
        /// </summary>
        public const string BackupDownloadInfo4Action = "BackupDownloadI4";

        /// <summary>
        /// Download backup media start
        /// </summary>
        public const string FileDownloadInfo4Action = "FileDownloadI4";

        /// <summary>
        /// File download completed
        /// </summary>
        public const string FileDownloadInfo6Action = "FileDownloadI6";

        /// <summary>
        /// Extracting from archive
        /// </summary>
        public const string ExtractFromArchiveInfo2Action = "ExtractFromArchiveI2";

        /// <summary>
        /// Extraction result
        /// </summary>
        public const string ExtractionResultInfo2Action = "ExtractionResultI2";

        /// <summary>
        /// File check results
        /// </summary>
        public const string FileCheckResultsInfo1Action = "FileCheckResultsI1";
        
        /// <summary>
        /// Backup media uploading error
        /// </summary>
        public const string BackupMediaUploadError4Action = "BackupMediaUploadE4";

        /// <summary>
        /// Deciding that it is time to take full backup
        /// </summary>
        public const string TakeFullBackupDueOtherAppLastBackupInfo4Action = "TakeFullBackupDueOtherAppLastBackupI4";

        /// <summary>
        /// Deciding that it is time to take full backup
        /// </summary>
        public const string TakeFullBackupDueEmptyLastBackupInfo4Action = "TakeFullBackupDueEmptyLastBackupI4";

        /// <summary>
        /// Deciding that it is time to take full backup
        /// </summary>
        public const string TakeFullBackupDueOtherJobLastBackupInfo4Action = "TakeFullBackupDueOtherJobLastBackupI4";

        /// <summary>
        /// Deciding that it is time to take full backup
        /// </summary>
        public const string TakeFullBackupDueDatabaseRestoredInfo4Action = "TakeFullBackupDueDatabaseRestoredI4";

        /// <summary>
        /// Deciding that it is time to take full backup
        /// </summary>
        public const string TakeFullBackupDueLastBackupFailedInfo6Action = "TakeFullBackupDueLastBackupFailedI6";

        /// <summary>
        /// Deciding that it is time to take full backup
        /// </summary>
        public const string TakeFullBackupDueLastBackupNotUploadedInfo6Action = "TakeFullBackupDueLastBackupNotUploadedI6";

        /// <summary>
        /// Deciding that it is time to take full backup
        /// </summary>
        public const string TakeFullBackupDueEmptyBackupInfo5Action = "TakeFullBackupDueEmptyBackupI5";

        /// <summary>
        /// Continuing missed backup
        /// </summary>        
        public const string TakeMissedBackupInfo6Action = "TakeMissedBackupI6";

        /// <summary>
        /// Objects for restore not found
        /// </summary>
        public const string ObjectsForRestoreNotFoundError2Action = "ObjectsForRestoreNotFoundE2";

        /// <summary>
        /// Archive main file not found
        /// </summary>
        public const string ArchiveMainFileNotFoundError3Action = "ArchiveMainFileNotFoundE3";

        /// <summary>
        /// Archive main files (*.003.sqlbak) is too many (more than one)
        /// </summary>
        public const string ArchiveMainFilesTooManyError3Action = "ArchiveMainFilesTooManyE3";

        /// <summary>
        /// Archive type cannot determine
        /// </summary>      
        public const string ArchiveTypeCannotDetermineErrorAction = "ArchiveTypeCannotDetermineE";

        /// <summary>
        /// More than one bakup file without archive engine
        /// </summary>        
        public const string MoreThanOneBackupFilesWithoutArchiveEngineErrorAction = "MoreThanOneBackupFilesWithoutArchiveEngineE";

        /// <summary>
        /// Backup chain request error
        /// </summary>        
        public const string BackupChainRequestError3Action = "BackupChainRequestE3";

        /// <summary>
        /// Backup download error
        /// </summary>        
        public const string DownloadBackupError1Action = "DownloadBackupE1";

        /// <summary>
        /// Backup extraction error
        /// </summary>        
        public const string ExtractBackupError1Action = "ExtractBackupE1";

        /// <summary>
        /// Backup object restore failed
        /// </summary>        
        public const string ObjectRestoreFailedError3Action = "ObjectRestoreFailedE3";

        /// <summary>
        /// Database media type
        /// </summary>
        public const string DatabaseMediaFileInfo2Action = "DB_MediaFileI2";

        /// <summary>
        /// Runs SQL statement on target DBMS
        /// </summary>
        public const string DBMS_RunSQLStatementInfo1Action = "DBMS_RunSQLStatementI1";

        /// <summary>
        /// Runs SQL statement on target DBMS
        /// </summary>
        public const string DBMS_RunSQLStatementInfo2Action = "DBMS_RunSQLStatementI2";

        /// <summary>
        /// Added parameter to SqlCommand
        /// </summary>
        public const string DBMS_SQLCommantParameterInfo2Action = "DBMS_SQLCommantParameterI2";

        /// <summary>
        /// Request exclusive DB use
        /// </summary>
        public const string DatabaseGetExclusiveAccessInfo1Action = "DB_GetExclusiveAccessI1";

        /// <summary>
        /// Release exclusive DB use
        /// </summary>
        public const string DatabaseReleaseExclusiveAccessInfo1Action = "DB_ReleaseExclusiveAccessI1";

        /// <summary>
        /// Objects for backup found
        /// </summary>
        public const string ObjectsForBackupFoundInfo1Action = "ObjectsForBackupFoundI1";

        /// <summary>
        /// Looking for objects
        /// </summary>
        public const string ObjectsForBackupError1Action = "ObjectsForBackupE1";

        /// <summary>
        /// Object information get problems
        /// </summary>
        public const string ObjectGetInfoError2Action = "ObjectGetInfoE2";

        /// <summary>
        /// Source information get problems
        /// </summary>
        public const string SourceGetInfoError1Action = "SourceGetInfoE1";

        /// <summary>
        /// Source information
        /// </summary>
        public const string SourceInformationInfo1Action = "SourceInfoI1";

        /// <summary>
        /// Cleanup archive begin
        /// </summary>
        public const string CleanupBeginInfo4Action = "CleanupBeginI4";

        /// <summary>
        /// Cleanup archive begin
        /// </summary>
        public const string CleanupBeginInfo5Action = "CleanupBeginI5";

        /// <summary>
        /// Cleanup archive results
        /// </summary>
        public const string CleanupResultsInfo2Action = "CleanupResultsI2";

        /// <summary>
        /// Backups searching on destination
        /// </summary>        
        public const string BackupsSearchInfo1Action = "BackupsSearchI1";

        /// <summary>
        /// Backups searching on destination
        /// </summary>        
        public const string BackupsSearchError1Action = "BackupsSearchE1";

        /// <summary>
        /// Backups searching on destination
        /// </summary>        
        public const string BackupsSearchError3Action = "BackupsSearchE3";

        /// <summary>
        /// Backups files found on destination
        /// </summary>        
        public const string FilesFoundInfo1Action = "FilesFoundI1";

        /// <summary>
        /// Backup objects not found error
        /// </summary>
        public const string ObjectsForBackupNotFoundErrorAction = "ObjectsForBackupNotFoundE";

        /// <summary>
        /// Backups found on destination
        /// </summary>
        public const string BackupsFoundInfo1Action = "BackupsFoundI1";

        /// <summary>
        /// Artefact deleted
        /// </summary>
        public const string CleanupBackupDeletedInfo2Action = "CleanupBackupDeletedI2";

        /// <summary>
        /// Script output
        /// </summary>
        public const string ScriptOutputInfo1Action = "ScriptOutputI1";

        /// <summary>
        /// Cleanup file delete error
        /// </summary>
        public const string CleanupFileDeleteError2Action = "CleanupFileDeleteE2";

        /// <summary>
        /// Notification sending delayed
        /// </summary>
        public const string NotificationQueuedInfo2Action = "NotificationQueuedI2";

        /// <summary>
        /// Notification sending delayed
        /// </summary>
        public const string NotificationQueuedInfo3Action = "NotificationQueuedI3";

        /// <summary>
        /// Notification prepare error
        /// </summary>
        public const string NotificationPrepareError2Action = "NotificationPrepareE2";

        /// <summary>
        /// After job started event
        /// </summary>
        public const string AfterJobStartedEventInfo1Action = "AfterJobStartedEventI1";

        /// <summary>
        /// Before job finished event
        /// </summary>
        public const string BeforeJobFinishedEventInfo1Action = "BeforeJobFinishedEventI1";

        /// <summary>
        /// Backup event info
        /// </summary>
        public const string BeforeBackupEventInfo2Action = "BeforeBackupEventI2";

        /// <summary>
        /// Backup event info
        /// </summary>
        public const string AfterBackupEventInfo2Action = "AfterBackupEventI2";

        /// <summary>
        /// Backup uploads event info
        /// </summary>
        public const string AfterBackupUploadsEventInfo1Action = "AfterBackupUploadsEventI1";

        /// <summary>
        /// Database before restore event info
        /// </summary>
        public const string BeforeRestoreEventInfo2Action = "BeforeRestoreEventI2";

        /// <summary>
        /// Database restored event info
        /// </summary>
        public const string AfterRestoreEventInfo2Action = "AfterRestoreEventI2";

        /// <summary>
        /// Database before backup event info
        /// </summary>
        public const string DB_BeforeBackupEventInfo1Action = "DB_BeforeBackupEventI1";

        /// <summary>
        /// Database after backup event info
        /// </summary>
        public const string DB_AfterBackupEventInfo1Action = "DB_AfterBackupEventI1";

        /// <summary>
        /// Database before restore event info
        /// </summary>
        public const string DB_BeforeRestoreEventInfo1Action = "DB_BeforeRestoreEventI1";

        /// <summary>
        /// Database after restore event info
        /// </summary>
        public const string DB_AfterRestoreEventInfo1Action = "DB_AfterRestoreEventI1";

        /// <summary>
        /// Shell executing script
        /// </summary>
        public const string ExecutingShellScriptInfo2Action = "ExecutingShellScriptI2";

        /// <summary>
        /// Source executing script
        /// </summary>
        public const string ExecutingSourceScriptInfo3Action = "ExecutingSourceScriptI3";

        /// <summary>
        /// Shell script executed
        /// </summary>
        public const string ShellScriptExecutedInfo2Action = "ShellScriptExecutedI2";

        /// <summary>
        /// Source script executed
        /// </summary>
        public const string SourceScriptExecutedInfo3Action = "SourceScriptExecutedI3";

        /// <summary>
        /// Shell script failed
        /// </summary>
        public const string ShellScriptFailedError2Action = "ShellScriptFailedE2";

        /// <summary>
        /// Source script failed
        /// </summary>
        public const string SourceScriptFailedError3Action = "SourceScriptFailedE3";

        /// <summary>
        /// Source script failed
        /// </summary>
        public const string SourceScriptFailedError4Action = "SourceScriptFailedE4";
    }
}
