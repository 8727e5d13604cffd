/*
 * Base storage settings, which expose only a path string.
 */
namespace Tortevik.SqlBak3.App.Storage.Common;

public interface IStorageSettingsBase
{
    string Path { get; }
}
