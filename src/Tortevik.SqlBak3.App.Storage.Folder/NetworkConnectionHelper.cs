/*
 * Opens Windows network connections to UNC shares and reference-counts them so several callers
 * share one connection per share. CreateNetworkConnection cuts the server-and-share prefix from
 * the path with a regex. Under a per-share lock, it either bumps the counter of a matching cache
 * entry or calls WNetAddConnection2W, retrying while busy, and records a new entry with count 1.
 * Each returned ConnectedResource decrements that count on Dispose, and the last one removes the
 * entry and cancels the connection. Paths that don't match yield null, and matching paths on other
 * platforms throw.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;

namespace Tortevik.SqlBak3.App.Storage.Folder;

internal static class NetworkConnectionHelper
{
    [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2W", CharSet = CharSet.Unicode)]
    [SupportedOSPlatform("windows")]
    static extern int WNetAddConnection(ref NetResourceA pstNetRes, string? psPassword, string? psUsername, int piFlags);

    [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2W", CharSet = CharSet.Unicode)]
    [SupportedOSPlatform("windows")]
    static extern int WNetCancelConnection(string psName, int piFlags, int pfForce);

    const int NO_ERROR = 0;
    /// <summary>
    /// This is the only result code that is retried; any other non-zero result is thrown as a
    /// Win32Exception.
    /// </summary>
    const int ERROR_BUSY = 170;

    /// <summary>
    /// Guarded by locking on the list itself; entries are found by remote name ignoring case, with
    /// at most one per share.
    /// </summary>
    static readonly List<CacheEntry> _cache = new();
    static string? _remoteNamePattern = null;

    private class CacheEntry
    {
        public CacheEntry(string remoteName, string? userName, string? password, int counter = 0)
        {
            RemoteName = remoteName;
            UserName = userName;
            // Only the hash of the password is kept, so a later credential check compares hashes,
            // not the password itself.
            PasswordHash = password?.GetHashCode();
            Counter = counter;
        }

        public string RemoteName { get; set; }
        public string? UserName { get; set; }
        public int? PasswordHash { get; set; }
        public int Counter { get; set; }
    }

    /// <summary>
    /// Field order and string marshalling must match the native NETRESOURCEW layout that
    /// WNetAddConnection2W reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct NetResourceA
    {
        public int iScope;
        public int iType;
        public int iDisplayType;
        public int iUsage;
        public string? sLocalName;
        public string? sRemoteName;
        public string? sComment;
        public string? sProvider;
    }

    private class ConnectedResource : IDisposable
    {
        readonly string _remoteName;

        public ConnectedResource(string remoteName)
        {
            _remoteName = remoteName;
        }

        public void Dispose()
        {
            // Takes the same per-share lock as CreateNetworkConnection, so a final disconnect
            // cannot interleave with a new connect to that share.
            lock (GetObjectForLock(_remoteName))
            {
                var c = GetCacheEntry(_remoteName);

                if (c != null)
                {
                    c.Counter--;
                    if (c.Counter <= 0)
                    {
                        lock (_cache)
                        {
                            _cache.Remove(c);
                        }
                        if (OperatingSystem.IsWindows())
                        {
                            // Passing 1 as pfForce cancels the connection even if it is in use.
                            WNetCancelConnection(c.RemoteName, 0, 1);
                        }
                    }
                }
            }
        }
    }

    private static CacheEntry? GetCacheEntry(string remoteName)
    {
        lock (_cache)
        {
            return _cache
                .Where(p => string.Equals(p.RemoteName, remoteName, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
        }
    }

    static object GetObjectForLock(string remoteName)
    {
        // Interning returns one shared instance for equal strings, so locking on it serialises
        // work per share; ToUpper matches the case-insensitive cache lookup.
        return string.Intern("NetworkConnectionHelper:" + remoteName.ToUpper());
    }

    static string GetRemoteNamePattern()
    {
        if (_remoteNamePattern is null)
        {
            var dsp = Path.DirectorySeparatorChar;
            var adsp = Path.AltDirectorySeparatorChar;
            // With '\' and '/' as separators, "\\srv\data\backups\x.bak" matches "\\srv\data", the
            // two leading separators plus server and share names.
            _remoteNamePattern = dsp != adsp
                ? $@"^(\{dsp}\{dsp}|\{adsp}\{adsp})[^\{dsp}\{adsp}]+(\{dsp}|\{adsp})[^\{dsp}\{adsp}]+"
                : $@"^\{dsp}\{dsp}[^\{dsp}]+(\{dsp})[^\{dsp}]+";
        }
        return _remoteNamePattern;
    }

    static bool TryExtractRemoteName(string uncPath, out string remoteName)
    {
        var match = Regex.Match(uncPath, GetRemoteNamePattern(), RegexOptions.Singleline);
        if (match.Success)
        {
            remoteName = match.Value;
            return true;
        }
        else
        {
            remoteName = string.Empty;
            return false;
        }
    }

    public static IDisposable? CreateNetworkConnection(string uncPath, string? userName, string? password, CancellationToken cancellationToken)
    {
        if (!TryExtractRemoteName(uncPath, out var remoteName))
        {
            return null;
        }

        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException(FolderStrings.ERROR_UncPathNotSupported);
        }

        // Treat empty credentials as absent
        if (userName == string.Empty)
        {
            userName = null;
        }
        // A password without a user name is dropped, so it is never sent alone.
        if (userName is null || password == string.Empty)
        {
            password = null;
        }

        lock (GetObjectForLock(remoteName))
        {
            var cacheEntry = GetCacheEntry(remoteName);
            if (cacheEntry != null)
            {
                // A share already connected with other credentials is refused instead of being
                // connected a second time.
                if (userName != cacheEntry.UserName || password?.GetHashCode() != cacheEntry.PasswordHash)
                {
                    throw new InvalidOperationException(
                        string.Format(FolderStrings.ERROR_NetworkResourceAlreadyConnected1, remoteName));
                }
                cacheEntry.Counter++;
            }
            else
            {
                // An empty local name connects to the share without mapping a drive letter.
                var nr = new NetResourceA
                {
                    iScope = 0x2,
                    iType = 0x1,
                    iDisplayType = 0x3,
                    iUsage = 0x1,
                    sLocalName = string.Empty,
                    sRemoteName = remoteName,
                    sComment = string.Empty,
                    sProvider = string.Empty,
                };
                var flags = 0;
                var tryCount = 0;
                int result;
                var tryCodes = new int[] { ERROR_BUSY };

                do
                {
                    result = WNetAddConnection(ref nr, password, userName, flags);
                    // Busy results are retried at most three times, after waits of 5, 10 and 15
                    // seconds; a fourth busy result reaches the else branch and is thrown.
                    if (tryCodes.Contains(result) && tryCount < 3)
                    {
                        tryCount++;
                        var delay = TimeSpan.FromSeconds(5 * tryCount);
                        var sw = Stopwatch.StartNew();

                        // Sleeping in 500 ms slices means a cancellation is noticed within about
                        // half a second. It then throws OperationCanceledException and releases
                        // the lock without adding an entry.
                        while (sw.Elapsed < delay)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            Thread.Sleep(500);
                        }
                    }
                    else if (result != NO_ERROR)
                    {
                        throw new Win32Exception(result);
                    }
                } while (result != NO_ERROR);

                // The count starts at 1 for this caller's connection.
                cacheEntry = new CacheEntry(remoteName, userName, password, 1);
                lock (_cache)
                {
                    _cache.Add(cacheEntry);
                }
            }

            // Every caller, new or reusing, gets its own disposer tied to the share name, and each
            // Dispose undoes one increment.
            var connectedResource = new ConnectedResource(cacheEntry.RemoteName);

            return connectedResource;
        }
    }
}
