/*
 * Base for per-storage connection settings: a required path plus a default-name hook.
 */
namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Common
{
    public abstract class AbstractStorageCommonSettings
    {
        public required string Path { get; init; }

        internal abstract string GetDefaultName();
    }
}
