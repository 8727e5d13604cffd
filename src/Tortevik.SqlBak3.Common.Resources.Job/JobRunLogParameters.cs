/*
 * Defines the fixed lowercase, hyphen-separated text keys that name job run log parameters,
 * declared only as string constants with no state or logic. Every value in the class differs from
 * all the others, so no two constants can be confused by value.
 */
namespace Tortevik.SqlBak3.Common.Resources.Job
{
    /// <summary>
    /// Because these are const fields, C# copies each value into every assembly that references it
    /// at compile time, so a changed value reaches those assemblies only after they are rebuilt.
    /// </summary>
    public static class JobRunLogParameters
    {
        public const string JobNameParameter = "job-name";
        public const string JobTypeParameter = "job-type";

        public const string ObjectNameParameter = "obj-name";
        public const string ObjectCreatedParameter = "obj-created";
        public const string ObjectStatusParameter = "obj-status";
        /// <summary>
        /// Source and target object names each have their own key, separate from
        /// ObjectNameParameter and from SourceNameParameter further down.
        /// </summary>
        public const string SourceObjectNameParameter = "src-obj-name";
        public const string TargetObjectNameParameter = "trg-obj-name";
        public const string RestoreAtParameter = "rest-at";
        public const string ObjectKindParameter = "obj-kind";

        public const string BackupTypeParameter = "bak-type";

        public const string BackupKindParameter = "bak-kind";

        public const string BackupTimeParameter = "bak-time";

        public const string SourceKindParameter = "src-kind";

        public const string BackupPhaseParameter = "bak-phase";
        public const string FilesParameter = "files";

        public const string SourceTypeParameter = "src-type";
        public const string SourceNameParameter = "src-name";
        public const string SourceInfoParameter = "src-info";
        public const string PercentParameter = "percent";
        public const string CompressPhaseParameter = "compr-phase";
        public const string UploadPhaseParameter = "upl-phase";
        public const string DownloadPhaseParameter = "dnl-phase";
        public const string ExtractionPhaseParameter = "ext-phase";
        public const string ErrorParameter = "error";
        public const string ErrorCountParameter = "error-count";

        public const string StorageNameParameter = "stor-name";
        public const string StorageTypeParameter = "stor-type";
        public const string StoragePathParameter = "stor-path";
        public const string FileNameParameter = "file-name";
        public const string FileSizeParameter = "file-size";
        /// <summary>
        /// "vol-size" and "vol-size1" differ only by the trailing digit, so a slip between them
        /// produces the other valid key rather than an unknown one.
        /// </summary>
        public const string VolumeSizeParameter = "vol-size";
        public const string VolumeSize1Parameter = "vol-size1";
        /// <summary>
        /// The results key differs from the single result key below only by its final "s", so keep
        /// the two apart when editing.
        /// </summary>
        public const string FileCheckResultsParameter = "file-check-results";
        public const string FileCheckTypeParameter = "file-check-type";
        public const string FileCheckResultParameter = "file-check-result";

        public const string CountParameter = "count";
        public const string IndexParameter = "index";
        /// <summary>
        /// The old and new kind and type keys are not declared in a regular order, and each value
        /// spells out its own old or new prefix, so go by the value rather than the position.
        /// </summary>
        public const string NewBackupTypeParameter = "new-bak-type";
        public const string OldBackupKindParameter = "old-bak-kind";
        public const string NewBackupKindParameter = "new-bak-kind";
        public const string OldBackupTypeParameter = "old-bak-type";
        public const string RestorePhaseParameter = "rst-phase";
        public const string VerificationPhaseParameter = "vrf-phase";

        public const string ObjectMediaFileLogicalNameParameter = "media-l-name";
        public const string ObjectMediaFilePhysicalNameParameter = "media-p-name";

        public const string SqlStatementParameter = "sql-stmt";
        public const string SqlParametersParameter = "sql-params";
        /// <summary>
        /// These two keys carry no "sql" prefix, unlike the statement and parameter-list keys just
        /// above them.
        /// </summary>
        public const string SqlParameterNameParameter = "param-name";
        public const string SqlParameterValueParameter = "param-val";

        public const string NotificationTypeParameter = "notif-type";
        public const string NotificationRecipientParameter = "notif-recipient";
        public const string NotificationChannelNameParameter = "notif-channel-name";
        public const string TextParameter = "text";

        public const string FilePathParameter = "file-path";
        public const string DbFilesParameter = "db-files";
    }
}
