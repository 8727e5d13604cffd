using System.CodeDom.Compiler;
using System.Runtime.Versioning;

namespace Tortevik.SqlBak3.App.Source.Common;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Tortevik.Utils;

/// <summary>
/// Abstract base class for selecting the appropriate source binary.
/// </summary>
public abstract class SourceBinarySelector
{
    private const string SourceSubFolder = "Source";
    
    /// <summary>
    /// Represents a folder record with its associated version.
    /// </summary>
    private sealed record FolderRecord(string Folder, Version Version);
    
    /// <summary>
    /// Filled with SourceBinaryFolder. For example, "Bin" gives the search pattern "Bin-*".
    /// </summary>
    private const string SourceFolderPattern = "{0}-*";

    protected SourceBinarySelector(ILogger? logger)
    {
        Logger = logger;
    }
    
    /// <summary>
    /// Logger.
    /// </summary>
    protected ILogger? Logger { get; }

    /// <summary>
    /// Used both for the folder that answers the version query and as the fallback when no
    /// versioned folder fits.
    /// </summary>
    protected abstract Version DefaultBinaryVersion { get; }

    /// <summary>
    /// Gets the binary folder for the source.
    /// </summary>
    /// <returns>
    /// A string representing the binary folder for the source.
    /// </returns>
    protected abstract string SourceBinaryFolder { get; }

    /// <summary>
    /// Asynchronously retrieves the source binary folder.
    /// </summary>
    /// <param name="defaultFolderOnly">
    /// If true, only the default folder is considered.
    /// </param>
    /// <param name="cancellationToken">
    /// A token to observe while waiting for the task to complete. Optional.
    /// </param>
    /// <returns>
    /// A <see cref="Task"/> representing the asynchronous operation, with a string result containing the source binary folder path.
    /// </returns>
    public async Task<string?> GetSourceBinaryFolderAsync(bool defaultFolderOnly,
        CancellationToken cancellationToken = default)
    {
        string? result;
        if (OperatingSystem.IsWindows())
        {
            // Only Windows selects a folder from the bundled ones.
            result = await WindowsImpl.GetSourceBinaryFolderAsync(this, defaultFolderOnly, cancellationToken).ConfigureAwait(false);
        }
        else if (OperatingSystem.IsLinux())
        {
            // No bundled binaries on Linux. The null makes GetProgramFilePathAsync fall back to
            // the bare program name.
            result = null;
        }
        else
        {
            // Any OS other than Windows and Linux throws.
            throw new PlatformNotSupportedException();
        }
        return result;
    }
    
    /// <summary>
    /// Asynchronously retrieves the version of the source.
    /// </summary>
    /// <param name="cancellationToken">
    /// A token to observe while waiting for the operation to complete.
    /// </param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains
    /// the version of the source.
    /// </returns>
    private async Task<Version> GetSourceVersionAsync(CancellationToken cancellationToken = default)
    {
        // While this flag is set, GetProgramFilePathAsync asks only for the default folder. If
        // DoGetSourceVersionAsync itself looks up a program path, it therefore does not start
        // another version query and recurse.
        IsSourceVersionRequesting = true;
        try
        {
            BeforeGetSourceVersion();
            // The version is always queried with the binaries of the default version's folder.
            var result = await DoGetSourceVersionAsync(GetSourceBinaryFolder(DefaultBinaryVersion), cancellationToken).ConfigureAwait(false);
            AfterGetSourceVersion(true);
            return result;
        }
        catch
        {
            // Runs before the exception is rethrown, so derived types see the failure first.
            AfterGetSourceVersion(false);
            throw;
        }
        finally
        {
            // Cleared on both success and failure, so a failed query does not leave later lookups
            // stuck on the default folder.
            IsSourceVersionRequesting = false;
        }
    }

    /// <summary>
    /// Method is called before get source version.
    /// </summary>
    protected abstract void BeforeGetSourceVersion();
    
    /// <summary>
    /// Method is called after get source version.
    /// </summary>
    protected abstract void AfterGetSourceVersion(bool success);
    
    /// <summary>
    /// Asynchronously retrieves the version of the source located in the specified source binary folder.
    /// </summary>
    /// <param name="sourceBinaryFolder">
    /// The path to the source binary folder. This folder is expected to contain source files or binaries
    /// from which the version will be queried.
    /// </param>
    /// <param name="cancellationToken">
    /// A token to observe while waiting for the task to complete. This is an optional parameter and defaults to none.
    /// </param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains the queried if found; otherwise, null.
    /// </returns>
    protected abstract Task<Version?> DoGetSourceVersionAsync(string sourceBinaryFolder,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Indicates is method <see cref="GetSourceVersionAsync"/> has been called.
    /// </summary>
    protected bool IsSourceVersionRequesting { get; private set; }

    /// <summary>
    /// Retrieves the folder path for the specified source binary version.
    /// </summary>
    /// <param name="binaryVersion">
    /// The version of the source binary for which the folder path is requested.
    /// </param>
    /// <returns>
    /// The full file system path to the folder containing the specified source binary version.
    /// </returns>
    private string GetSourceBinaryFolder(Version binaryVersion)
        => Path.Combine(GetSourcesRootFolder(), GetSourceBinaryFolderName(binaryVersion));

    /// <summary>
    /// Gets the root folder where the source binaries are stored.
    /// </summary>
    /// <returns>
    /// A string representing the root folder path for the source binaries.
    /// </returns>
    private static string GetSourcesRootFolder()
    {
        // Falls back to the current directory when the assembly location yields no folder.
        string appFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";
        return Path.Combine(appFolder, SourceSubFolder);
    }
        
    /// <summary>
    /// Gets the folder name for the source binary based on the provided version.
    /// </summary>
    /// <param name="binaryVersion">
    /// The version of the source binary for which to get the folder name.
    /// </param>
    /// <returns>
    /// A string that represents the folder name for the source binary of the specified version.
    /// </returns>
    private string GetSourceBinaryFolderName(Version binaryVersion)
        => $"{SourceBinaryFolder}-{binaryVersion}";

    [SupportedOSPlatform("Windows")]
    private static class WindowsImpl
    {
        /// <summary>
        /// Asynchronously retrieves the folder containing the program files for the specified source.
        /// </summary>
        /// <param name="selector">An instance of <see cref="SourceBinarySelector"/> used to select the source binary.</param>
        /// <param name="defaultFolderOnly">Indicates whether to use the default program folder only, ignoring specified and versioned folders.</param>
        /// <param name="cancellationToken">A token to observe while waiting for the task to complete.</param>
        /// <returns>
        /// A task representing the asynchronous operation. The task result contains the path to the program folder,
        /// or <c>null</c> if no valid folder is found.
        /// </returns>
        public static async Task<string?> GetSourceBinaryFolderAsync(SourceBinarySelector selector, bool defaultFolderOnly,
            CancellationToken cancellationToken = default)
        {
            // Computed even when the version is queried, since it is also the fallback below.
            var defaultFolder = selector.GetSourceBinaryFolder(selector.DefaultBinaryVersion);

            string result;
            if (defaultFolderOnly)
            {
                result = defaultFolder;
            }
            else
            {
                // Starts a program from the default folder, so that folder must hold a working
                // binary.
                var sourceVersion = await selector.GetSourceVersionAsync(cancellationToken).ConfigureAwait(false);

                // Picks the highest folder version not above the source version. With Bin-5.7,
                // Bin-8.0 and Bin-8.4 and a source at 8.1, the result is Bin-8.0. With a source at
                // 5.6 no folder fits, and the default folder and version are used.
                var folderRecord = GetSourceFolders(GetSourcesRootFolder(), selector.SourceBinaryFolder)
                    .OrderBy(static x => x.Version)
                    .Where(x => sourceVersion >= x.Version)
                    .LastOrDefault(new FolderRecord(defaultFolder, selector.DefaultBinaryVersion));
                result = folderRecord.Folder;
            }
            
            return result;
        }
        
        /// <summary>
        /// Retrieves folder records for source binaries located within the specified root folder.
        /// </summary>
        /// <param name="sourcesRootFolder">
        /// The root folder containing the source directories.
        /// </param>
        /// <param name="sourceBinaryFolderName">
        /// The name of the source binary folder to search for within the root folder.
        /// </param>
        /// <returns>
        /// An enumerable collection of FolderRecord objects representing the source folders.
        /// Each FolderRecord contains the folder path and the parsed version of the source.
        /// </returns>
        private static IEnumerable<FolderRecord> GetSourceFolders(string sourcesRootFolder, string sourceBinaryFolderName)
        {
            // Only direct subfolders named "<SourceBinaryFolder>-*" are searched.
            var sourceFolders = Directory.GetDirectories(sourcesRootFolder,
                string.Format(SourceFolderPattern, sourceBinaryFolderName), SearchOption.TopDirectoryOnly);
            foreach (var sourceFolder in sourceFolders)
            {
                var verionPart = sourceFolder;
                // The version is the text after the last '-'. The search pattern guarantees at
                // least one '-' in the folder name.
                var delimiterIndex = sourceFolder.LastIndexOf('-') + 1;
                // A folder whose suffix does not parse as a Version, such as "Bin-old", is skipped
                // silently.
                if (Version.TryParse(verionPart.Substring(delimiterIndex, verionPart.Length - delimiterIndex),
                        out var version))
                {
                    yield return new(sourceFolder, version);
                }
            }
        }
    }
}

public abstract class SourceBinarySelector<T> : SourceBinarySelector
    where T : struct, Enum
{
    /// <summary>
    /// Inheritors must return specified by user program folder. I not specified must return null.
    /// </summary>
    /// <returns>
    /// Specified by user program folder. I not specified must return null.
    /// </returns>
    protected abstract string? GetSpecifiedBinaryFolder();
    
    protected abstract string GetProgramName(T program);

    protected abstract string GetProgramDirectoryNotFoundMessage(string binFolder);

    protected abstract string GetProgramNotFoundMessage(string programFilePath);

    protected SourceBinarySelector(ILogger? logger) : base(logger)
    {
    }

    /// <summary>
    /// Asynchronously retrieves the file path of the specified program.
    /// </summary>
    /// <param name="program">
    /// The program whose file path needs to be retrieved.
    /// </param>
    /// <param name="defaultFolderOnly">
    /// A boolean value indicating whether to search in the default folder only.
    /// </param>
    /// <param name="cancellationToken">
    /// A class provides a way to request the cancellation of operations. (Optional)
    /// </param>
    /// <returns>
    /// A <see cref="Task"/> representing the asynchronous operation. The task result contains the file path to the program.
    /// </returns>
    /// <exception cref="DirectoryNotFoundException">
    /// Thrown when the specified binary folder does not exist.
    /// </exception>
    /// <exception cref="FileNotFoundException">
    /// Thrown when the program file is not found in the specified folder.
    /// </exception>
    public async Task<string> GetProgramFilePathAsync(T program, bool defaultFolderOnly,
        CancellationToken cancellationToken = default)
    {
        // When the version is being queried, only the default folder is asked for, which keeps the
        // lookup from recursing.
        var binFolder = await GetSpecifiedBinaryFolder()
            .NotNullOrEmptyAsync(() => GetSourceBinaryFolderAsync(defaultFolderOnly || IsSourceVersionRequesting, cancellationToken))
            .ConfigureAwait(false);

        string result;
        // No folder yields the bare program name with no folder part.
        if (string.IsNullOrEmpty(binFolder))
        {
            result = GetProgramName(program);
        }
        else
        {
            // When the folder exists, the program path is built inside it.
            if (Directory.Exists(binFolder))
            {
                result = Path.Combine(binFolder, GetProgramName(program));
            }
            else
            {
                { if (!string.IsNullOrEmpty(GetSpecifiedBinaryFolder())) throw new DirectoryNotFoundException(GetProgramDirectoryNotFoundMessage(binFolder)); };
                // A folder the user gave must exist, or DirectoryNotFoundException is thrown. A
                // selected folder that is missing falls back to the bare program name.
                result = GetProgramName(program);
            }
        }

        // Checked only when the result has a folder part that exists. A bare name is never checked
        // here, so the exception means the folder is present but lacks the program.
        binFolder = Path.GetDirectoryName(result);
        if (!string.IsNullOrEmpty(binFolder) && Directory.Exists(binFolder) && !File.Exists(result))
        {
            throw new FileNotFoundException(GetProgramNotFoundMessage(result), result);
        }

        return result;
    }
}
