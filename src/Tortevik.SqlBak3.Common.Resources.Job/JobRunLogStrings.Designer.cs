namespace Tortevik.SqlBak3.Common.Resources.Job {
    using System;
    
    
    /// <summary>
    ///   Represents localized job run log strings.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class JobRunLogStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal JobRunLogStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tortevik.SqlBak3.Common.Resources.Job.JobRunLogStrings", typeof(JobRunLogStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        #region Additional methods

        /// <summary>
        ///   Looks up a localized string similar to Successfully finished: the second backup was made, after the event method was called..
        /// </summary>
        public static string AfterBackupEventI2 {
            get {
                return ResourceManager.GetString("AfterBackupEventI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully finished: the second upload of a backup was made, after the event method was called..
        /// </summary>
        public static string AfterBackupUploadsEventI1 {
            get {
                return ResourceManager.GetString("AfterBackupUploadsEventI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup job started. Start reason: {0}..
        /// </summary>
        public static string AfterJobStartedEventI1 {
            get {
                return ResourceManager.GetString("AfterJobStartedEventI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully finished: the second database restoring was made, after the event method was called..
        /// </summary>
        public static string AfterRestoreEventI2 {
            get {
                return ResourceManager.GetString("AfterRestoreEventI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Archive &apos;{0}&apos; does not contain backup data archive file..
        /// </summary>
        public static string ArchiveMainFileNotFoundE3 {
            get {
                return ResourceManager.GetString("ArchiveMainFileNotFoundE3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In archive &apos;{0}&apos; exist more than one backup data archive files..
        /// </summary>
        public static string ArchiveMainFilesTooManyE3 {
            get {
                return ResourceManager.GetString("ArchiveMainFilesTooManyE3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can not determine archive type. The main archive file &apos;{0}&apos; is not an archive file or Tortevik.SqlBak3 is not installed on this computer..
        /// </summary>
        public static string ArchiveTypeCannotDetermineE {
            get {
                return ResourceManager.GetString("ArchiveTypeCannotDetermineE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: starting load backups from the destination &apos;{1}&apos;..
        /// </summary>
        public static string BackupChainBuildedI2 {
            get {
                return ResourceManager.GetString("BackupChainBuildedI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The backups found belong to more than one source.
        /// </summary>
        public static string BackupChainMultiplieSourcesError {
            get {
                return ResourceManager.GetString("BackupChainMultiplieSourcesError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Building a backup chain: {0}..
        /// </summary>
        public static string BackupChainBuildI1 {
            get {
                return ResourceManager.GetString("BackupChainBuildI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: backup chain request from &apos;{1}&apos; failed: {2}..
        /// </summary>
        public static string BackupChainRequestE3 {
            get {
                return ResourceManager.GetString("BackupChainRequestE3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}] Download file ({1}) from &apos;{2}&apos; to &apos;{3}&apos;. File is not an integrity backup, it is same as &apos;{4}&apos; becouse of there is same hash or has no hash..
        /// </summary>
        public static string BackupDownloadI4 {
            get {
                return ResourceManager.GetString("BackupDownloadI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to          Compressed data size: {0}
        ///         Compressed data last modification time: {1}
        ///         Compressed data hash:      {2}.
        /// </summary>
        public static string BackupMediaCompressedInfoI3 {
            get {
                return ResourceManager.GetString("BackupMediaCompressedInfoI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compressed backup size: {0}.
        /// </summary>
        public static string BackupMediaCompressedSizeI1 {
            get {
                return ResourceManager.GetString("BackupMediaCompressedSizeI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting backup compress to files, compoesr: {0}.
        /// </summary>
        public static string BackupMediaCompressWithVolumesI1 {
            get {
                return ResourceManager.GetString("BackupMediaCompressWithVolumesI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to          Uncompressed data size: {0}
        ///         Uncompressed data last modification time: {1}
        ///         Uncompressed data hash:      {2}.
        /// </summary>
        public static string BackupMediaInfoI3 {
            get {
                return ResourceManager.GetString("BackupMediaInfoI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup size: {0}.
        /// </summary>
        public static string BackupMediaSizeI1 {
            get {
                return ResourceManager.GetString("BackupMediaSizeI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: uploading error: {1}
        /// Description: {2}.
        /// </summary>
        public static string BackupMediaUploadE4 {
            get {
                return ResourceManager.GetString("BackupMediaUploadE4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Start uploading &apos;{1}&apos; backup file...
        ///Size: {2}.
        /// </summary>
        public static string BackupMediaUploadI3 {
            get {
                return ResourceManager.GetString("BackupMediaUploadI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Backup file &apos;{1}&apos; uploaded succesfully. Size: {2}..
        /// </summary>
        public static string BackupMediaUploadI4 {
            get {
                return ResourceManager.GetString("BackupMediaUploadI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup file (&apos;{0}&apos; destination) uploading to emergency location...
        ///Size: {1}.
        /// </summary>
        public static string BackupMediaUploadToEmergencyI1 {
            get {
                return ResourceManager.GetString("BackupMediaUploadToEmergencyI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Found {1} backup files in destination &apos;{2}&apos;.
        /// </summary>
        public static string BackupsFoundI1 {
            get {
                return ResourceManager.GetString("BackupsFoundI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backups searching complited with errors:
        ///{0}.
        /// </summary>
        public static string BackupsSearchE1 {
            get {
                return ResourceManager.GetString("BackupsSearchE1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Backups searching error in destination &apos;{1}&apos;: {2}..
        /// </summary>
        public static string BackupsSearchE3 {
            get {
                return ResourceManager.GetString("BackupsSearchE3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backups searching from {0} destination(s)....
        /// </summary>
        public static string BackupsSearchI1 {
            get {
                return ResourceManager.GetString("BackupsSearchI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully finished: the first backup will be made, before the event method is called..
        /// </summary>
        public static string BeforeBackupEventI2 {
            get {
                return ResourceManager.GetString("BeforeBackupEventI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup job finished, exit reason: {0}..
        /// </summary>
        public static string BeforeJobFinishedEventI1 {
            get {
                return ResourceManager.GetString("BeforeJobFinishedEventI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully finished: the first database restoring will be made, before the event method is called.
        /// </summary>
        public static string BeforeRestoreEventI2 {
            get {
                return ResourceManager.GetString("BeforeRestoreEventI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Backup deleted from &apos;{1}&apos;.
        /// </summary>
        public static string CleanupBackupDeletedI2 {
            get {
                return ResourceManager.GetString("CleanupBackupDeletedI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cleanup archive. ID: {0}; Destination: &apos;{1}&apos;; Archive: &apos;{2}&apos;; File: &apos;{3}&apos;..
        /// </summary>
        public static string CleanupBeginI4 {
            get {
                return ResourceManager.GetString("CleanupBeginI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cleanup backup. Backup: &apos;{0}&apos;; Date: {1}; Destination: &apos;{2}&apos;; File: &apos;{3}&apos;..
        /// </summary>
        public static string CleanupBeginI5 {
            get {
                return ResourceManager.GetString("CleanupBeginI5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File delete error (&apos;{0}&apos; &apos;{1}&apos;:
        ///{2}).
        /// </summary>
        public static string CleanupFileDeleteE2 {
            get {
                return ResourceManager.GetString("CleanupFileDeleteE2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: In destination &apos;{1}&apos; was found {2} backups, deleted {3}..
        /// </summary>
        public static string CleanupResultsI2 {
            get {
                return ResourceManager.GetString("CleanupResultsI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start notyfing database for backup in progress...
        ///[{0}].
        /// </summary>
        public static string DB_AfterBackupEventI1 {
            get {
                return ResourceManager.GetString("DB_AfterBackupEventI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start notyfing database for database restoring in progress...
        ///[{0}].
        /// </summary>
        public static string DB_AfterRestoreEventI1 {
            get {
                return ResourceManager.GetString("DB_AfterRestoreEventI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start notyfing database for backuping...
        ///[{0}].
        /// </summary>
        public static string DB_BeforeBackupEventI1 {
            get {
                return ResourceManager.GetString("DB_BeforeBackupEventI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start notyfing database for database restoring...
        ///[{0}].
        /// </summary>
        public static string DB_BeforeRestoreEventI1 {
            get {
                return ResourceManager.GetString("DB_BeforeRestoreEventI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Getting [{0}] exclusive database access...
        ///.
        /// </summary>
        public static string DB_GetExclusiveAccessI1 {
            get {
                return ResourceManager.GetString("DB_GetExclusiveAccessI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Database media type: {1}.
        /// </summary>
        public static string DB_MediaFileI2 {
            get {
                return ResourceManager.GetString("DB_MediaFileI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Releasing [{0}] exclusive database access...
        ///.
        /// </summary>
        public static string DB_ReleaseExclusiveAccessI1 {
            get {
                return ResourceManager.GetString("DB_ReleaseExclusiveAccessI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Restoring database &apos;{1}&apos;. Type: {2}; Date: {3}..
        /// </summary>
        public static string DB_RestoreDatabaseI4 {
            get {
                return ResourceManager.GetString("DB_RestoreDatabaseI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Restoring database &apos;{1}&apos;: {2} items, {3}% copleted; {4}.
        /// </summary>
        public static string DB_RestoreProgressI4 {
            get {
                return ResourceManager.GetString("DB_RestoreProgressI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restoring database &apos;{0}&apos;. File number: {1}; file: &apos;{2}&apos; ({3} items, {4}% copleted); total: {5} items, {6}% copleted; estimated time left: {7}.
        /// </summary>
        public static string DB_RestoreProgressI5 {
            get {
                return ResourceManager.GetString("DB_RestoreProgressI5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Verifing database &apos;{1}&apos; backup file. File number: {2}; file: &apos;{3}&apos; ({4} items, {5}% copleted); total: {6} items, {7}% copleted; estimated time left: {8}.
        /// </summary>
        public static string DB_RestoreVerifyProgressI5 {
            get {
                return ResourceManager.GetString("DB_RestoreVerifyProgressI5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Database &apos;{1}&apos;: name: {2}; creation date: {3}; state: {4}.
        /// </summary>
        public static string DB_StatusI3 {
            get {
                return ResourceManager.GetString("DB_StatusI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Database &apos;{1}&apos;: {2} items, {3}% copleted; {4}.
        /// </summary>
        public static string DB_StatusI4 {
            get {
                return ResourceManager.GetString("DB_StatusI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Verifying database &apos;{1}&apos; backup. File set number: {2}..
        /// </summary>
        public static string DB_VerifyDatabaseI3 {
            get {
                return ResourceManager.GetString("DB_VerifyDatabaseI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Running SQL statement on DBMS.
        ///[{1}].
        /// </summary>
        public static string DBMS_RunSQLStatementI1 {
            get {
                return ResourceManager.GetString("DBMS_RunSQLStatementI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Running SQL statement: {1}.
        /// </summary>
        public static string DBMS_RunSQLStatementI2 {
            get {
                return ResourceManager.GetString("DBMS_RunSQLStatementI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: SQL command parameter name: {1}; value: {2}.
        /// </summary>
        public static string DBMS_SQLCommantParameterI2 {
            get {
                return ResourceManager.GetString("DBMS_SQLCommantParameterI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup download failed:
        ///{0}.
        /// </summary>
        public static string DownloadBackupE1 {
            get {
                return ResourceManager.GetString("DownloadBackupE1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Destination &apos;{1}&apos;, files max size: {2}..
        /// </summary>
        public static string DstFileSizeLimitI3 {
            get {
                return ResourceManager.GetString("DstFileSizeLimitI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executing shell script: {0}.
        ///Timeout: {1}.
        /// </summary>
        public static string ExecutingShellScriptI2 {
            get {
                return ResourceManager.GetString("ExecutingShellScriptI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Executing &apos;{1}&apos; source script: {2}.
        ///Timeout: {3}.
        /// </summary>
        public static string ExecutingSourceScriptI3 {
            get {
                return ResourceManager.GetString("ExecutingSourceScriptI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup extraction failed:
        ///{0}.
        /// </summary>
        public static string ExtractBackupE1 {
            get {
                return ResourceManager.GetString("ExtractBackupE1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: unpacking file &apos;{1}&apos; from &apos;{2}&apos; archive..
        /// </summary>
        public static string ExtractFromArchiveI2 {
            get {
                return ResourceManager.GetString("ExtractFromArchiveI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Extraction ready with {1} file(s).
        /// </summary>
        public static string ExtractionResultI2 {
            get {
                return ResourceManager.GetString("ExtractionResultI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to      File is in the storage: {0}
        ///         Expected file size:    {1} bytes
        ///         Actual file size:      {2} bytes.
        /// </summary>
        public static string FileCheckResultsI1 {
            get {
                return ResourceManager.GetString("FileCheckResultsI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Downloading &apos;{1}&apos; from &apos;{2}&apos; to &apos;{3}&apos;..
        /// </summary>
        public static string FileDownloadI4 {
            get {
                return ResourceManager.GetString("FileDownloadI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Downloaded file &apos;{1}&apos; from &apos;{2}&apos; to &apos;{3}&apos;ysize: {4}, download duraction {5}, average speed: {6}/sec..
        /// </summary>
        public static string FileDownloadI6 {
            get {
                return ResourceManager.GetString("FileDownloadI6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Files found: {1}.
        /// </summary>
        public static string FilesFoundI1 {
            get {
                return ResourceManager.GetString("FilesFoundI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uploading &apos;{0}&apos; to &apos;{1}&apos; with &apos;{2}&apos; path on the &apos;{3}&apos; host..
        /// </summary>
        public static string FileUploadI4 {
            get {
                return ResourceManager.GetString("FileUploadI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup job {0} started: file &apos;{1}&apos;.
        /// </summary>
        public static string JobBeginI2 {
            get {
                return ResourceManager.GetString("JobBeginI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup job {0} cancelled by &apos;{1}&apos;.
        /// </summary>
        public static string JobCancelledI2 {
            get {
                return ResourceManager.GetString("JobCancelledI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup job {0} interrupted with errors: {1}.
        /// </summary>
        public static string JobEndE3 {
            get {
                return ResourceManager.GetString("JobEndE3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup job {0} finished. Result: {1}..
        /// </summary>
        public static string JobEndI2 {
            get {
                return ResourceManager.GetString("JobEndI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup job interrupted unexpectedly, parameters may be corrupted, try convert to the last job version in the job configuration editor..
        /// </summary>
        public static string JobInterruptedUnexpectedlyE {
            get {
                return ResourceManager.GetString("JobInterruptedUnexpectedlyE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The backup chain contains more than one backup file, but there is no archive engine installed on this computer. Start restoring on the Tortevik.SqlBak3 backup archive computer or restore backup(s) manually..
        /// </summary>
        public static string MoreThanOneBackupFilesWithoutArchiveEngineE {
            get {
                return ResourceManager.GetString("MoreThanOneBackupFilesWithoutArchiveEngineE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: error while trying to prepare notification via &apos;{1}&apos; transport:
        ///{2}.
        /// </summary>
        public static string NotificationPrepareE2 {
            get {
                return ResourceManager.GetString("NotificationPrepareE2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notification of &apos;{0}&apos; type placed to quiew. Transport: &apos;{1}&apos;..
        /// </summary>
        public static string NotificationQueuedI2 {
            get {
                return ResourceManager.GetString("NotificationQueuedI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notification of &apos;{0}&apos; type queued and will be sent on backup job finished. Transport: &apos;{1}&apos;; message: {2}..
        /// </summary>
        public static string NotificationQueuedI3 {
            get {
                return ResourceManager.GetString("NotificationQueuedI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to          Uncompressed size: {0}
        ///         Compressed size:   {1}
        ///         {2}% of uncompressed size.
        /// </summary>
        public static string ObjectBackupCompressI3 {
            get {
                return ResourceManager.GetString("ObjectBackupCompressI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: compressing backup object to file &apos;{1}&apos;.
        /// </summary>
        public static string ObjectBackupCompressToFileI2 {
            get {
                return ResourceManager.GetString("ObjectBackupCompressToFileI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: error while backup &apos;{1}&apos; object of database/directory &apos;{2}&apos;:
        ///{3}.
        /// </summary>
        public static string ObjectBackupE4 {
            get {
                return ResourceManager.GetString("ObjectBackupE4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: compressing file &apos;{1}&apos; to &apos;{2}&apos;.
        /// </summary>
        public static string ObjectBackupFileCompressI1 {
            get {
                return ResourceManager.GetString("ObjectBackupFileCompressI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: starting backup of &apos;{1}&apos; object of &apos;{2}&apos; database...
        ///[{3}].
        /// </summary>
        public static string ObjectBackupI4 {
            get {
                return ResourceManager.GetString("ObjectBackupI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: backup of &apos;{1}&apos; object of &apos;{2}&apos; database successfully complited. Object size: {3}, backup time: {4}..
        /// </summary>
        public static string ObjectBackupI5 {
            get {
                return ResourceManager.GetString("ObjectBackupI5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Verifing &apos;{1}&apos; object of database/directory &apos;{2}&apos; backup. File: &apos;{3}&apos;..
        /// </summary>
        public static string ObjectBackupVerifyI2 {
            get {
                return ResourceManager.GetString("ObjectBackupVerifyI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot get &apos;{0}&apos; object info of &apos;{1}&apos; source: {2}.
        /// </summary>
        public static string ObjectGetInfoE2 {
            get {
                return ResourceManager.GetString("ObjectGetInfoE2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restoring &apos;{0}&apos; object error: {1}
        ///Exception data: {2}.
        /// </summary>
        public static string ObjectRestoreFailedE3 {
            get {
                return ResourceManager.GetString("ObjectRestoreFailedE3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Searching for objects...
        ///.
        /// </summary>
        public static string ObjectsForBackupE1 {
            get {
                return ResourceManager.GetString("ObjectsForBackupE1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: Objects found: {1}.
        /// </summary>
        public static string ObjectsForBackupFoundI1 {
            get {
                return ResourceManager.GetString("ObjectsForBackupFoundI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is no objects to backup found by given filter(s)..
        /// </summary>
        public static string ObjectsForBackupNotFoundE {
            get {
                return ResourceManager.GetString("ObjectsForBackupNotFoundE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: try get backup chain with id {1} from &apos;{2}&apos; source, but no data available. Destination: &apos;{3}&apos;..
        /// </summary>
        public static string ObjectsForRestoreNotFoundE2 {
            get {
                return ResourceManager.GetString("ObjectsForRestoreNotFoundE2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup phase completed.
        /// </summary>
        public static string R_BackupPhaseCompleted {
            get {
                return ResourceManager.GetString("R_BackupPhaseCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup phase completed..
        /// </summary>
        public static string R_BackupPhaseCompletedDot {
            get {
                return ResourceManager.GetString("R_BackupPhaseCompletedDot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup phase is processing......
        /// </summary>
        public static string R_BackupPhaseProcessingDots {
            get {
                return ResourceManager.GetString("R_BackupPhaseProcessingDots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File integrity verification passed successfully.
        /// </summary>
        public static string R_CheckFileIntegrityPassed {
            get {
                return ResourceManager.GetString("R_CheckFileIntegrityPassed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File integrity verification was skipped.
        /// </summary>
        public static string R_CheckFileIntegritySkipped {
            get {
                return ResourceManager.GetString("R_CheckFileIntegritySkipped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compression phase completed.
        /// </summary>
        public static string R_CompressPhaseCompleted {
            get {
                return ResourceManager.GetString("R_CompressPhaseCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compression phase is compressing......
        /// </summary>
        public static string R_CompressPhaseCompressingDots {
            get {
                return ResourceManager.GetString("R_CompressPhaseCompressingDots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download phase completed.
        /// </summary>
        public static string R_DownloadPhaseCompleted {
            get {
                return ResourceManager.GetString("R_DownloadPhaseCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download phase is transferring......
        /// </summary>
        public static string R_DownloadPhaseTransferringDots {
            get {
                return ResourceManager.GetString("R_DownloadPhaseTransferringDots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download phase is validating......
        /// </summary>
        public static string R_DownloadPhaseValidatingDots {
            get {
                return ResourceManager.GetString("R_DownloadPhaseValidatingDots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extract phase completed.
        /// </summary>
        public static string R_ExtractPhaseCompleted {
            get {
                return ResourceManager.GetString("R_ExtractPhaseCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extract phase is extracting......
        /// </summary>
        public static string R_ExtractPhaseExtractingDots {
            get {
                return ResourceManager.GetString("R_ExtractPhaseExtractingDots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore phase completed.
        /// </summary>
        public static string R_RestorePhaseCompleted {
            get {
                return ResourceManager.GetString("R_RestorePhaseCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore phase completed..
        /// </summary>
        public static string R_RestorePhaseCompletedDot {
            get {
                return ResourceManager.GetString("R_RestorePhaseCompletedDot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore phase is restoring......
        /// </summary>
        public static string R_RestorePhaseRestoringDots {
            get {
                return ResourceManager.GetString("R_RestorePhaseRestoringDots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload phase completed.
        /// </summary>
        public static string R_UploadPhaseCompleted {
            get {
                return ResourceManager.GetString("R_UploadPhaseCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload phase is preparing......
        /// </summary>
        public static string R_UploadPhasePreparingDots {
            get {
                return ResourceManager.GetString("R_UploadPhasePreparingDots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload phase is transferring......
        /// </summary>
        public static string R_UploadPhaseTransferringDots {
            get {
                return ResourceManager.GetString("R_UploadPhaseTransferringDots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload phase is validating......
        /// </summary>
        public static string R_UploadPhaseValidatingDots {
            get {
                return ResourceManager.GetString("R_UploadPhaseValidatingDots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verification phase completed.
        /// </summary>
        public static string R_VerificationPhaseCompleted {
            get {
                return ResourceManager.GetString("R_VerificationPhaseCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verification phase is processing......
        /// </summary>
        public static string R_VerificationPhaseProcessingDots {
            get {
                return ResourceManager.GetString("R_VerificationPhaseProcessingDots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: script output: {1}.
        /// </summary>
        public static string ScriptOutputI1 {
            get {
                return ResourceManager.GetString("ScriptOutputI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shell script execution success: {0}.
        ///Exit code: {1}.
        /// </summary>
        public static string ShellScriptExecutedI2 {
            get {
                return ResourceManager.GetString("ShellScriptExecutedI2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shell script execution fail. Script filename: {0}.
        ///Error: {1}.
        /// </summary>
        public static string ShellScriptFailedE2 {
            get {
                return ResourceManager.GetString("ShellScriptFailedE2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot get source [{0}] information:
        ///{1}.
        /// </summary>
        public static string SourceGetInfoE1 {
            get {
                return ResourceManager.GetString("SourceGetInfoE1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}]: source type: {1}; path: {2}; possible object count: {3}.
        /// </summary>
        public static string SourceInfoI1 {
            get {
                return ResourceManager.GetString("SourceInfoI1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [{0}] Source maintaining: &apos;{1}&apos; operation, &apos;{2}&apos; database source.
        /// </summary>
        public static string SourceMaintainingI3 {
            get {
                return ResourceManager.GetString("SourceMaintainingI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start source objects backup. ID: {0}; Destination: &apos;{1}&apos;; Source: &apos;{2}&apos;; File: &apos;{3}&apos;..
        /// </summary>
        public static string SourceObjectsBackupI3 {
            get {
                return ResourceManager.GetString("SourceObjectsBackupI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source script execution success: {0}.
        ///Exit code: {1}.
        /// </summary>
        public static string SourceScriptExecutedI3 {
            get {
                return ResourceManager.GetString("SourceScriptExecutedI3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source script execution fail. Script filename: {0}.
        ///Error: {1}.
        /// </summary>
        public static string SourceScriptFailedE3 {
            get {
                return ResourceManager.GetString("SourceScriptFailedE3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source script execution fail. Source type: {0}; script filename: {1}.
        ///Error: {2}.
        /// </summary>
        public static string SourceScriptFailedE4 {
            get {
                return ResourceManager.GetString("SourceScriptFailedE4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Storages for Retentions &apos;{0}&apos; not specified to backup on job &apos;{1}&apos;. Put a retentions on schedule with &apos;{0}&apos; option or add storage to Storages for Backup (and other lists) on &apos;Destinations&apos; tab..
        /// </summary>
        public static string StoragesForBackupKindNotSpecifiedBackupE2 {
            get {
                return ResourceManager.GetString("StoragesForBackupKindNotSpecifiedBackupE2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Storages for Retentions &apos;{0}&apos; not specified to upload on job &apos;{1}&apos; destinations. Put a retentions on schedule with &apos;{0}&apos; option or remove &apos;{0}&apos; option on schedule..
        /// </summary>
        public static string StoragesForBackupKindNotSpecifiedUploadE2 {
            get {
                return ResourceManager.GetString("StoragesForBackupKindNotSpecifiedUploadE2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID:{0} 
        ///[{1}]: scheduling full backup due database &apos;{2}&apos; was restored recent time..
        /// </summary>
        public static string TakeFullBackupDueDatabaseRestoredI4 {
            get {
                return ResourceManager.GetString("TakeFullBackupDueDatabaseRestoredI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID:{0} 
        ///[{1}]: scheduling full backup due last backup is empty - no backup files found. Backup file(s) may be moved or deleted and backup chain is broken..
        /// </summary>
        public static string TakeFullBackupDueEmptyBackupI5 {
            get {
                return ResourceManager.GetString("TakeFullBackupDueEmptyBackupI5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID:{0} 
        ///[{1}]: scheduling full backup due last backup is empty - no backup files found. Backup file(s) may be moved or deleted and backup chain is broken..
        /// </summary>
        public static string TakeFullBackupDueEmptyLastBackupI4 {
            get {
                return ResourceManager.GetString("TakeFullBackupDueEmptyLastBackupI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID:{0} 
        ///[{1}]: scheduling full backup due previous job backup failed and was not uploaded. This job:{2}; failed job:{3}..
        /// </summary>
        public static string TakeFullBackupDueLastBackupFailedI6 {
            get {
                return ResourceManager.GetString("TakeFullBackupDueLastBackupFailedI6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID:{0} 
        ///[{1}]: scheduling full backup due previous backup was completed, but no one file was uploaded. This job:{2}; failed job:{3}..
        /// </summary>
        public static string TakeFullBackupDueLastBackupNotUploadedI6 {
            get {
                return ResourceManager.GetString("TakeFullBackupDueLastBackupNotUploadedI6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID:{0} 
        ///[{1}]: scheduling full backup due last backup is from other application..
        /// </summary>
        public static string TakeFullBackupDueOtherAppLastBackupI4 {
            get {
                return ResourceManager.GetString("TakeFullBackupDueOtherAppLastBackupI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID:{0} 
        ///[{1}]: scheduling full backup due last backup is from other backup job..
        /// </summary>
        public static string TakeFullBackupDueOtherJobLastBackupI4 {
            get {
                return ResourceManager.GetString("TakeFullBackupDueOtherJobLastBackupI4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID:{0} 
        ///[{1}]: continuing previous missed backup ({2}).
        /// </summary>
        public static string TakeMissedBackupI6 {
            get {
                return ResourceManager.GetString("TakeMissedBackupI6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Job interrupted with unexpected error: {0}
        ///Exception: {1}
        ///Stack trace: 
        ///{2}.
        /// </summary>
        public static string UnexpectedErrorE1 {
            get {
                return ResourceManager.GetString("UnexpectedErrorE1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting backup compress to files without compression, only to size options, compoesr: {0}.
        /// </summary>
        public static string ZeroCompressWithVolumesI1 {
            get {
                return ResourceManager.GetString("ZeroCompressWithVolumesI1", resourceCulture);
            }
        }


        #endregion
    }
}
