/*
 * Copies folder credentials and the path from a backup or restore job's common settings into the
 * handler's settings object; both public constructors only chain to the protected one.
 */
using System.Diagnostics.CodeAnalysis;
using static Tortevik.SqlBak3.App.Storage.Folder.FolderObjectsHandler;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Folder
{
    internal class FolderObjectsHandlerSettings: IStorageSettings
    {
        [SetsRequiredMembers]
        protected FolderObjectsHandlerSettings(FolderCommonSettings commonSettings, string? pathOverride = null)
        {
            UserName = commonSettings.UserName;
            // The source property is UserPassword; here it becomes Password.
            Password = commonSettings.UserPassword;
            // A non-null override wins over the stored path, so the same storage can be pointed at
            // another folder.
            Path = pathOverride ?? commonSettings.Path;
        }

        [SetsRequiredMembers]
        public FolderObjectsHandlerSettings(BackupJobFolderSettings settings, string? pathOverride = null)
            : this(settings.CommonSettings, pathOverride) {}

        [SetsRequiredMembers]
        public FolderObjectsHandlerSettings(RestoreJobFolderSettings settings, string? pathOverride = null)
            : this(settings.CommonSettings, pathOverride) {}

        public string? UserName { get; set; }
        public string? Password { get; set; }
        public required string Path { get; set; }
    }
}
