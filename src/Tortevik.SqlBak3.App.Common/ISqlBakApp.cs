/*
 * Describes the running application: its folder names, temp folder and path resolver.
 */
using Tortevik.Common;

namespace Tortevik.SqlBak3.App.Common;

public interface ISqlBakApp : ISqlBakAppInfo
{
    string ProducerFolderName { get; }

    string ProductFolderName { get; }
    
    string GetTempFolderPath();
    
    IPathResolver GetPathResolver();
}
