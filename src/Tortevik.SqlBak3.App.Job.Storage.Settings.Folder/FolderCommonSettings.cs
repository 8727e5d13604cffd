using Tortevik.SqlBak3.App.Job.Storage.Settings.Common;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Folder
{
    public class FolderCommonSettings : AbstractStorageCommonSettings
    {
        /// <summary>
        /// User name to log into network shared folder etc.
        /// </summary>
        public string? UserName { get; init; }

        /// <summary>
        /// User password to log into network shared folder etc.
        /// </summary>
        public string? UserPassword { get; init; }

        /// <summary>
        /// The folder path itself serves as the default name; both credentials may stay null.
        /// </summary>
        internal override string GetDefaultName() => Path;
    }
}
